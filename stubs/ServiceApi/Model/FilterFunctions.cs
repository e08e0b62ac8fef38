// Stand-in for the service client API library (filter functions and their values), written
// from its callers in 00*/src.
using System;
using System.Collections.Generic;
using CoreLib.Net;

namespace NetLimiter.Service
{
    /// <summary>
    /// One test of a filter. IsMatch false negates it.
    /// </summary>
    [Serializable]
    public abstract class FilterFunction
    {
        protected FilterFunction()
        {
            IsMatch = true;
        }

        public bool IsMatch { get; set; }

        /// <summary>A deep copy of the function (the values are immutable and are shared).</summary>
        public virtual FilterFunction BinaryClone()
        {
            return (FilterFunction)MemberwiseClone();
        }
    }

    /// <summary>
    /// A filter function holding a list of values; it matches when any value matches.
    /// </summary>
    [Serializable]
    public abstract class FilterFunctionT<T> : FilterFunction
    {
        protected FilterFunctionT()
        {
            Values = new List<T>();
        }

        protected FilterFunctionT(T value)
            : this()
        {
            Values.Add(value);
        }

        public List<T> Values { get; set; }

        public override FilterFunction BinaryClone()
        {
            var res = (FilterFunctionT<T>)MemberwiseClone();
            res.Values = Values == null ? null : new List<T>(Values);
            return res;
        }
    }

    [Serializable]
    public class FFAppIdEqual : FilterFunctionT<AppId>
    {
        public FFAppIdEqual()
        {
        }

        public FFAppIdEqual(AppId appId)
            : base(appId)
        {
        }
    }

    [Serializable]
    public class FFUserEqual : FilterFunctionT<Sid>
    {
        public FFUserEqual()
        {
        }

        public FFUserEqual(Sid sid)
            : base(sid)
        {
        }
    }

    [Serializable]
    public class FFProtocolEqual : FilterFunctionT<ushort>
    {
        public FFProtocolEqual()
        {
        }

        public FFProtocolEqual(int protocol)
            : base(checked((ushort)protocol))
        {
        }
    }

    [Serializable]
    public class FFDomainNameEqual : FilterFunctionT<DomainNameFilterValue>
    {
        public FFDomainNameEqual()
        {
        }
    }

    [Serializable]
    public class FFTagEqual : FilterFunctionT<AppTagFilterValue>
    {
        public FFTagEqual()
        {
        }

        public FFTagEqual(string tag)
            : base(new AppTagFilterValue(tag))
        {
        }
    }

    [Serializable]
    public class FFPathEqual : FilterFunctionT<AppPathFilterValue>
    {
        public FFPathEqual()
        {
        }

        public FFPathEqual(string path)
            : base(new AppPathFilterValue(path))
        {
        }
    }

    [Serializable]
    public class FFPathContains : FilterFunctionT<AppPathFilterValue>
    {
        public FFPathContains()
        {
        }
    }

    [Serializable]
    public class FFRemoteAddressInRange : FilterFunctionT<IPRangeFilterValue>
    {
        public FFRemoteAddressInRange()
        {
        }

        public FFRemoteAddressInRange(IPRangeFilterValue range)
            : base(range)
        {
        }
    }

    [Serializable]
    public class FFLocalAddressInRange : FilterFunctionT<IPRangeFilterValue>
    {
        public FFLocalAddressInRange()
        {
        }
    }

    [Serializable]
    public class FFRemotePortInRange : FilterFunctionT<PortRangeFilterValue>
    {
        public FFRemotePortInRange()
        {
        }

        public FFRemotePortInRange(PortRangeFilterValue range)
            : base(range)
        {
        }
    }

    [Serializable]
    public class FFLocalPortInRange : FilterFunctionT<PortRangeFilterValue>
    {
        public FFLocalPortInRange()
        {
        }
    }

    /// <summary>Matches traffic on the networks with the given indexes.</summary>
    [Serializable]
    public class FFNetworkIxEquals : FilterFunctionT<ushort>
    {
        public FFNetworkIxEquals()
        {
        }
    }

    /// <summary>Matches the traffic of the processes with the given ids.</summary>
    [Serializable]
    public class FFProcessIdEqual : FilterFunctionT<ulong>
    {
        public FFProcessIdEqual(ulong processId)
            : base(processId)
        {
        }
    }

    /// <summary>Matches the traffic of the connection nodes with the given ids.</summary>
    [Serializable]
    public class FFConnectionNodeIdEquals : FilterFunctionT<ulong>
    {
        public FFConnectionNodeIdEquals(ulong nodeId)
            : base(nodeId)
        {
        }
    }

    [Serializable]
    public class FFIsInternetTraffic : FilterFunction
    {
    }

    [Serializable]
    public class FFIsLocalNetworkTraffic : FilterFunction
    {
    }

    [Serializable]
    public class FFIsLoopbackTraffic : FilterFunction
    {
    }

    [Serializable]
    public class FFIsForwardTraffic : FilterFunction
    {
    }

    /// <summary>An inclusive range of addresses.</summary>
    [Serializable]
    public sealed class IPRange
    {
        public IPRange(IPAddress start, IPAddress end)
        {
            Start = start;
            End = end;
        }

        public IPAddress Start { get; private set; }

        public IPAddress End { get; private set; }
    }

    /// <summary>
    /// An address range value: a single address, a from-to pair or an address with a prefix
    /// length (a network, from its first to its last address).
    /// </summary>
    [Serializable]
    public sealed class IPRangeFilterValue
    {
        public IPRangeFilterValue(IPAddress address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            Range = new IPRange(address, address);
        }

        public IPRangeFilterValue(IPAddress from, IPAddress to)
        {
            if (from == null)
                throw new ArgumentNullException(nameof(from));
            if (to == null)
                throw new ArgumentNullException(nameof(to));
            if (from.CompareTo(to) > 0)
                Range = new IPRange(to, from);
            else
                Range = new IPRange(from, to);
        }

        public IPRangeFilterValue(IPAddress address, int prefixLength)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            byte[] bytes = address.ToSystemNetAddress().GetAddressBytes();
            int bits = bytes.Length * 8;
            if (prefixLength < 0 || prefixLength > bits)
                throw new ArgumentOutOfRangeException(nameof(prefixLength));

            byte[] first = new byte[bytes.Length];
            byte[] last = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                int keep = Math.Max(0, Math.Min(8, prefixLength - i * 8));
                byte mask = (byte)(0xFF << (8 - keep));
                first[i] = (byte)(bytes[i] & mask);
                last[i] = (byte)(bytes[i] | ~mask);
            }
            Range = new IPRange(IPAddress.Create(new System.Net.IPAddress(first)), IPAddress.Create(new System.Net.IPAddress(last)));
        }

        public IPRangeFilterValue(string from, string to)
            : this(IPAddress.Parse(from), IPAddress.Parse(to))
        {
        }

        public IPRange Range { get; private set; }

        public override string ToString()
        {
            if (Range.Start.CompareTo(Range.End) == 0)
                return Range.Start.ToString();
            return Range.Start + " - " + Range.End;
        }
    }

    /// <summary>An inclusive port range.</summary>
    [Serializable]
    public sealed class PortRangeFilterValue
    {
        public PortRangeFilterValue(ushort port)
            : this(port, port)
        {
        }

        public PortRangeFilterValue(ushort from, ushort to)
        {
            Start = Math.Min(from, to);
            End = Math.Max(from, to);
        }

        public ushort Start { get; private set; }

        public ushort End { get; private set; }

        public override string ToString()
        {
            return Start == End ? Start.ToString() : Start + "-" + End;
        }
    }

    [Serializable]
    public sealed class AppPathFilterValue
    {
        public AppPathFilterValue(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public static implicit operator AppPathFilterValue(string path)
        {
            return path == null ? null : new AppPathFilterValue(path);
        }

        public override string ToString()
        {
            return Path;
        }
    }

    [Serializable]
    public sealed class AppTagFilterValue
    {
        public AppTagFilterValue(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; private set; }

        public static implicit operator AppTagFilterValue(string tag)
        {
            return tag == null ? null : new AppTagFilterValue(tag);
        }

        public static explicit operator string(AppTagFilterValue value)
        {
            return value == null ? null : value.Tag;
        }

        public override string ToString()
        {
            return Tag;
        }
    }

    [Serializable]
    public sealed class DomainNameFilterValue
    {
        public DomainNameFilterValue(string domain)
        {
            Domain = domain;
        }

        public string Domain { get; private set; }

        public override string ToString()
        {
            return Domain;
        }
    }
}
