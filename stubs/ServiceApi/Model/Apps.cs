// Stand-in for the service client API library (applications, SIDs, users, app list), written
// from its callers in 00*/src.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NetLimiter.Service
{
    /// <summary>
    /// A Windows security identifier, kept in its binary form (revision, sub-authority count,
    /// 48-bit big-endian identifier authority, 32-bit little-endian sub-authorities).
    /// </summary>
    [Serializable]
    public sealed class Sid : IEquatable<Sid>
    {
        private readonly byte[] _bytes;

        internal Sid(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));
            if (bytes.Length < 8 || bytes.Length != 8 + 4 * bytes[1])
                throw new ArgumentException("Not a binary SID.", nameof(bytes));
            _bytes = (byte[])bytes.Clone();
        }

        /// <summary>A copy of the binary form.</summary>
        public byte[] Bytes
        {
            get { return (byte[])_bytes.Clone(); }
        }

        /// <summary>An app container (store app) SID: S-1-15-2-…</summary>
        public bool IsStoreAppSid
        {
            get { return Authority == 15 && SubAuthorityCount >= 1 && GetSubAuthority(0) == 2; }
        }

        /// <summary>A service SID: S-1-5-80-…</summary>
        public bool IsServiceSid
        {
            get { return Authority == 5 && SubAuthorityCount >= 1 && GetSubAuthority(0) == 80; }
        }

        private int SubAuthorityCount
        {
            get { return _bytes[1]; }
        }

        private ulong Authority
        {
            get
            {
                ulong res = 0;
                for (int i = 2; i < 8; i++)
                    res = (res << 8) | _bytes[i];
                return res;
            }
        }

        private uint GetSubAuthority(int ix)
        {
            int o = 8 + ix * 4;
            return (uint)(_bytes[o] | _bytes[o + 1] << 8 | _bytes[o + 2] << 16 | _bytes[o + 3] << 24);
        }

        /// <summary>
        /// Parses the text form "S-1-5-21-…". Returns null when the text is not a SID.
        /// </summary>
        public static Sid FromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var parts = text.Trim().Split('-');
            if (parts.Length < 3 || parts.Length > 3 + 15 || !string.Equals(parts[0], "S", StringComparison.OrdinalIgnoreCase))
                return null;

            byte revision;
            if (!byte.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out revision))
                return null;

            ulong authority;
            string auth = parts[2];
            if (auth.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (!ulong.TryParse(auth.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out authority))
                    return null;
            }
            else if (!ulong.TryParse(auth, NumberStyles.None, CultureInfo.InvariantCulture, out authority))
            {
                return null;
            }
            if (authority > 0xFFFFFFFFFFFF)
                return null;

            int count = parts.Length - 3;
            var bytes = new byte[8 + 4 * count];
            bytes[0] = revision;
            bytes[1] = (byte)count;
            for (int i = 0; i < 6; i++)
                bytes[2 + i] = (byte)(authority >> (8 * (5 - i)));
            for (int i = 0; i < count; i++)
            {
                uint sub;
                if (!uint.TryParse(parts[3 + i], NumberStyles.None, CultureInfo.InvariantCulture, out sub))
                    return null;
                bytes[8 + 4 * i] = (byte)sub;
                bytes[9 + 4 * i] = (byte)(sub >> 8);
                bytes[10 + 4 * i] = (byte)(sub >> 16);
                bytes[11 + 4 * i] = (byte)(sub >> 24);
            }
            return new Sid(bytes);
        }

        /// <summary>The text form, e.g. "S-1-5-80-…".</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("S-").Append(_bytes[0].ToString(CultureInfo.InvariantCulture)).Append('-');
            ulong authority = Authority;
            if (authority >= 0x100000000)
                sb.Append("0x").Append(authority.ToString("X12", CultureInfo.InvariantCulture));
            else
                sb.Append(authority.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < SubAuthorityCount; i++)
                sb.Append('-').Append(GetSubAuthority(i).ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        public bool Equals(Sid other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return _bytes.SequenceEqual(other._bytes);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Sid);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte b in _bytes)
                hash = hash * 31 + b;
            return hash;
        }

        public static bool operator ==(Sid a, Sid b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(Sid a, Sid b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Identifies an application: its path, its package or service SID, or both (a service
    /// hosted by a shared executable). Paths compare without regard to case.
    /// </summary>
    [Serializable]
    public sealed class AppId : IEquatable<AppId>
    {
        public AppId(string path)
            : this(path, null)
        {
        }

        public AppId(string path, Sid sid)
        {
            Path = path;
            Sid = sid;
        }

        public string Path { get; private set; }

        public Sid Sid { get; private set; }

        public bool IsAppEmpty
        {
            get { return string.IsNullOrEmpty(Path); }
        }

        public bool IsSidEmpty
        {
            get { return Sid == null; }
        }

        public bool IsEmpty
        {
            get { return IsAppEmpty && IsSidEmpty; }
        }

        public bool Equals(AppId other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return string.Equals(Path ?? "", other.Path ?? "", StringComparison.OrdinalIgnoreCase) && Sid == other.Sid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AppId);
        }

        public override int GetHashCode()
        {
            int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(Path ?? "");
            if (Sid != null)
                hash = hash * 31 + Sid.GetHashCode();
            return hash;
        }

        public static bool operator ==(AppId a, AppId b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(AppId a, AppId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            if (Sid == null)
                return Path ?? "";
            if (string.IsNullOrEmpty(Path))
                return Sid.ToString();
            return Path + " (" + Sid + ")";
        }
    }

    /// <summary>
    /// What the service knows about an application: its version resource texts and tags.
    /// </summary>
    [Serializable]
    public class AppInfo
    {
        public AppInfo(AppId appId)
        {
            AppId = appId;
            Tags = new List<string>();
        }

        public AppId AppId { get; private set; }

        public List<string> Tags { get; set; }

        public string CompanyName { get; set; }

        public string FileDescription { get; set; }

        public string FileVersion { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }
    }

    /// <summary>A Windows service.</summary>
    [Serializable]
    public class SvcAppInfo : AppInfo
    {
        public SvcAppInfo(AppId appId)
            : base(appId)
        {
        }
    }

    /// <summary>A store (packaged) app.</summary>
    [Serializable]
    public class StoreAppInfo : AppInfo
    {
        public StoreAppInfo(AppId appId)
            : base(appId)
        {
        }
    }

    /// <summary>A user account of the service's machine.</summary>
    public class UserInfo
    {
        public Sid Sid { get; set; }

        public string Name { get; set; }
    }

    /// <summary>The account name a SID resolves to.</summary>
    public class SidName
    {
        /// <summary>"DOMAIN\name" or just "name".</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A network the service knows (seen through the project's NetworkVM.Model); FFNetworkIxEquals
    /// matches its Index.
    /// </summary>
    [Serializable]
    public class NetworkInfo
    {
        public string Id { get; set; }

        public ushort Index { get; set; }

        public string Name { get; set; }
    }
}

namespace NetLimiter.Service.AppList
{
    /// <summary>An installed Windows service.</summary>
    public class AppListSvcItem
    {
        public Sid Sid { get; set; }

        /// <summary>The service's command line (image path, possibly quoted, with arguments).</summary>
        public string Path { get; set; }

        /// <summary>The service (key) name.</summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>An installed store app.</summary>
    public class AppListStoreItem
    {
        /// <summary>The package's app container SID.</summary>
        public Sid Sid { get; set; }

        /// <summary>The package family name.</summary>
        public string Name { get; set; }

        /// <summary>The display name; may be an indirect string ("@{…}").</summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Resolves indirect strings ("@{package?ms-resource://…}", "@file.dll,-12") of the app list.
    /// </summary>
    public static class IndirectString
    {
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int SHLoadIndirectString(string source, StringBuilder outBuf, int outBufSize, IntPtr reserved);

        /// <summary>
        /// A plain string is returned as it is; an indirect one is loaded through Windows, and
        /// the fallback is returned when it can't be (or on another system).
        /// </summary>
        public static string Translate(string value, string fallback)
        {
            if (string.IsNullOrEmpty(value))
                return fallback;
            if (!value.StartsWith("@", StringComparison.Ordinal))
                return value;
            if (!OperatingSystem.IsWindows())
                return fallback;

            try
            {
                var buf = new StringBuilder(1024);
                if (SHLoadIndirectString(value, buf, buf.Capacity, IntPtr.Zero) == 0 && buf.Length > 0)
                    return buf.ToString();
            }
            catch (Exception)
            {
            }
            return fallback;
        }
    }
}
