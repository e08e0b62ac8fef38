using NLClientApp.Core.Properties;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// LangExtension is a MarkupExtension (System.Xaml), which the test host cannot load; its
    /// texts come from this resource, which can.
    /// </summary>
    public class LangTests
    {
        [Fact]
        public void StringsResource_GivesAKeysTextAndNullForAnUnknownKey()
        {
            Assert.Equal("Driver is installed", Strings.ResourceManager.GetString("AboutBoxDrvInstalled"));
            Assert.Equal("Driver is installed", Strings.AboutBoxDrvInstalled);
            Assert.Null(Strings.ResourceManager.GetString("NoSuchKey"));
        }
    }
}
