/*
 * Feeds user text to the static Parse methods of the port-range and IP-range value view models.
 * Each test checks the parsed model or display name for good text and the exception type for bad
 * text. Parse throws instead of returning null, so a caller has to catch ArgumentException,
 * FormatException and OverflowException.
 */
using NLClientApp.Core.ViewModels;
using System;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The filter function editor adds the values these parse from the user's text.
    /// </summary>
    public class FilterValueTests
    {
        [Fact]
        public void PortRange_ParsesOneOrTwoPorts_AndRefusesBadText()
        {
            // A dash splits the text into Start and End, so "80-90" gives 80 and 90.
            var range = FilterValPortRangeVM.Parse("80-90");
            Assert.Equal(80, range.Model.Start);
            Assert.Equal(90, range.Model.End);
            // A single port gives a range named by that one port.
            Assert.Equal("443", FilterValPortRangeVM.Parse("443").Name);

            // A second dash gives three parts, which is refused as an ArgumentException rather
            // than parsed as a number.
            Assert.Throws<ArgumentException>(() => FilterValPortRangeVM.Parse("1-2-3"));
            // 70000 is above the port maximum of 65535, so the numeric parse overflows.
            Assert.Throws<OverflowException>(() => FilterValPortRangeVM.Parse("70000"));
            Assert.Throws<FormatException>(() => FilterValPortRangeVM.Parse("http"));
        }

        [Fact]
        public void IPRange_ParsesAddressRangeAndPrefix_AndRefusesBadText()
        {
            // Surrounding spaces are trimmed, and the name is written as start, spaced dash, end.
            Assert.Equal("10.0.0.1 - 10.0.0.9", FilterValIPRangeVM.Parse(" 10.0.0.1 - 10.0.0.9 ").Name);
            // A /24 prefix clears the host bits for the start and sets them for the end, so .77
            // becomes .0 through .255.
            Assert.Equal("192.168.1.0 - 192.168.1.255", FilterValIPRangeVM.Parse("192.168.1.77/24").Name);
            // A lone address, IPv6 included, is named as itself.
            Assert.Equal("::1", FilterValIPRangeVM.Parse("::1").Name);

            // More than one dash, like more than one slash below, is an ArgumentException; text
            // that is no address is a FormatException.
            Assert.Throws<ArgumentException>(() => FilterValIPRangeVM.Parse("1.1.1.1-2.2.2.2-3.3.3.3"));
            Assert.Throws<ArgumentException>(() => FilterValIPRangeVM.Parse("1.1.1.1/8/8"));
            Assert.Throws<FormatException>(() => FilterValIPRangeVM.Parse("not an address"));
        }
    }
}
