// Stand-in for the maker's CoreLib library (CoreLib.Net.IPAddress), which can't be had here;
// written from its callers. An IPv4 or IPv6 address held as bytes, compared by value.
using System;
using System.Net.Sockets;

namespace CoreLib.Net
{
    [Serializable]
    public class IPAddress : IComparable<IPAddress>, IEquatable<IPAddress>
    {
        private readonly byte[] _bytes;
        private readonly long _scopeId;

        private IPAddress(byte[] bytes, long scopeId)
        {
            _bytes = bytes;
            _scopeId = scopeId;
        }

        private bool IsIPv6 => _bytes.Length == 16;

        /// <summary>
        /// True for 127.0.0.0/8, ::1 and an IPv4 loopback address mapped to IPv6.
        /// </summary>
        public bool IsLoopback
        {
            get
            {
                if (!IsIPv6)
                    return _bytes[0] == 127;

                var addr = ToSystemNetAddress();
                if (addr.IsIPv4MappedToIPv6)
                    return addr.MapToIPv4().GetAddressBytes()[0] == 127;
                return System.Net.IPAddress.IsLoopback(addr);
            }
        }

        /// <summary>
        /// Parses IPv4 or IPv6 text; throws FormatException on bad input.
        /// </summary>
        public static IPAddress Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            return Create(System.Net.IPAddress.Parse(text.Trim()));
        }

        public static IPAddress Create(System.Net.IPAddress address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (address.AddressFamily != AddressFamily.InterNetwork && address.AddressFamily != AddressFamily.InterNetworkV6)
                throw new ArgumentException("Only IPv4 and IPv6 addresses are supported.", nameof(address));

            long scopeId = address.AddressFamily == AddressFamily.InterNetworkV6 ? address.ScopeId : 0;
            return new IPAddress(address.GetAddressBytes(), scopeId);
        }

        public System.Net.IPAddress ToSystemNetAddress()
        {
            if (IsIPv6)
                return new System.Net.IPAddress((byte[])_bytes.Clone(), _scopeId);
            return new System.Net.IPAddress((byte[])_bytes.Clone());
        }

        public override string ToString()
        {
            return ToSystemNetAddress().ToString();
        }

        /// <summary>
        /// IPv4 addresses sort before IPv6 ones; within a family, by bytes (network order).
        /// A null other sorts first.
        /// </summary>
        public int CompareTo(IPAddress other)
        {
            if (ReferenceEquals(other, null))
                return 1;
            if (_bytes.Length != other._bytes.Length)
                return _bytes.Length.CompareTo(other._bytes.Length);
            for (int i = 0; i < _bytes.Length; i++)
            {
                if (_bytes[i] != other._bytes[i])
                    return _bytes[i].CompareTo(other._bytes[i]);
            }
            return _scopeId.CompareTo(other._scopeId);
        }

        public bool Equals(IPAddress other)
        {
            return !ReferenceEquals(other, null) && CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPAddress);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte b in _bytes)
                hash = hash * 31 + b;
            return hash * 31 + _scopeId.GetHashCode();
        }

        public static bool operator ==(IPAddress a, IPAddress b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(IPAddress a, IPAddress b)
        {
            return !(a == b);
        }
    }
}
