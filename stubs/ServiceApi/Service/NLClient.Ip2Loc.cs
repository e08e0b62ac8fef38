// Stand-in for the service client API library: the IP-location database of the in-process
// service (NLClient's Ip2Loc members), written from their callers (the version checker, the
// connection and statistics lists, the WHOIS panel). It installs (from the CSV or the ZIP archive
// it comes in) and reads IP2Location's LITE DB1 CSV: one "from","to","country code","country name" row per address range, the addresses as
// numbers. The installed file and its version live in Ip2LocFolderName.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        private const string Ip2LocFileName = "IP2LOCATION-LITE-DB1.CSV";
        private const string Ip2LocVersionFileName = "version.txt";
        private const string Ip2LocType = "LITE DB1";
        private const string Ip2LocFolder = "IP2Location";

        private readonly object _ip2LocLock = new object();
        private Ip2LocDb _ip2Loc;

        /// <summary>
        /// The country of the address in the installed database; null when none is installed or
        /// the address is in none of its ranges.
        /// </summary>
        public NLInfoTools.Location GetIpLocation(IPAddress address)
        {
            CheckOpened();
            return FindIpLocation(address);
        }

        /// <summary>GetIpLocation for the host's log events, also while the client connects.</summary>
        internal NLInfoTools.Location FindIpLocation(IPAddress address)
        {
            var path = Path.Combine(LocalService.DataFolder, Ip2LocFolder, Ip2LocFileName);
            if (address == null)
                return null;
            lock (_ip2LocLock)
            {
                if (!File.Exists(path))
                    return null;
                var stamp = File.GetLastWriteTimeUtc(path);
                if (_ip2Loc == null || _ip2Loc.Stamp != stamp)
                    _ip2Loc = Ip2LocDb.Load(path, stamp);
                return _ip2Loc.Find(address);
            }
        }

        /// <summary>The installed database's version and date; null when none is installed.</summary>
        public NLInfoTools.Ip2LocLocalVersions GetIp2LocVersion()
        {
            var folder = Ip2LocFolderName;
            var path = Path.Combine(folder, Ip2LocFileName);
            if (!File.Exists(path))
                return null;
            Version version = null;
            var versionPath = Path.Combine(folder, Ip2LocVersionFileName);
            if (File.Exists(versionPath))
                Version.TryParse(File.ReadAllText(versionPath).Trim(), out version);
            return new NLInfoTools.Ip2LocLocalVersions
            {
                MasterDbVersion = new NLInfoTools.Ip2LocDbVersion { Version = version, BuildDate = File.GetLastWriteTime(path), Type = Ip2LocType }
            };
        }

        public string Ip2LocFolderName
        {
            get
            {
                CheckOpened();
                return Path.Combine(LocalService.DataFolder, Ip2LocFolder);
            }
        }

        /// <summary>
        /// Checks that the file is a LITE DB1 CSV (or a ZIP archive holding one, as the download
        /// comes), copies the CSV into Ip2LocFolderName and records its version. Returns the error
        /// text, or null when it was installed.
        /// </summary>
        public string InstallIp2LocDB(string filePath)
        {
            var folder = Ip2LocFolderName;
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return string.Format("File not found: {0}", filePath);
            string csv = filePath;
            try
            {
                if (IsZip(filePath))
                {
                    csv = Path.GetTempFileName();
                    using (var zip = ZipFile.OpenRead(filePath))
                    {
                        var entry = zip.Entries.FirstOrDefault(x => x.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));
                        if (entry == null)
                            throw new FormatException(string.Format("No CSV file in {0}", filePath));
                        entry.ExtractToFile(csv, true);
                    }
                }
                var db = Ip2LocDb.Load(csv, DateTime.MinValue);
                Directory.CreateDirectory(folder);
                lock (_ip2LocLock)
                {
                    var dest = Path.Combine(folder, Ip2LocFileName);
                    File.Copy(csv, dest, true);
                    File.WriteAllText(Path.Combine(folder, Ip2LocVersionFileName), Ip2LocVersionOf(filePath).ToString());
                    db.Stamp = File.GetLastWriteTimeUtc(dest);
                    _ip2Loc = db;
                }
                return null;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException || ex is FormatException || ex is OverflowException)
            {
                return ex.Message;
            }
            finally
            {
                if (csv != filePath)
                    File.Delete(csv);
            }
        }

        /// <summary>True when the file starts as a ZIP archive does ("PK\x03\x04").</summary>
        private static bool IsZip(string path)
        {
            var head = new byte[4];
            using (var stream = File.OpenRead(path))
                return stream.Read(head, 0, 4) == 4 && head[0] == 0x50 && head[1] == 0x4B && head[2] == 3 && head[3] == 4;
        }

        /// <summary>
        /// The version in the downloaded file's name (the version checker's download is named
        /// "name-version.ext"), else the year and month the file was written.
        /// </summary>
        private static Version Ip2LocVersionOf(string filePath)
        {
            Version version;
            var match = Regex.Match(Path.GetFileName(filePath), @"-(\d+(?:\.\d+)+)");
            if (match.Success && Version.TryParse(match.Groups[1].Value, out version))
                return version;
            var date = File.GetLastWriteTime(filePath);
            return new Version(date.Year, date.Month);
        }

        /// <summary>The ranges of a database file, sorted by their first address.</summary>
        private sealed class Ip2LocDb
        {
            private UInt128[] _from;
            private UInt128[] _to;
            private string[] _codes;
            private string[] _names;

            public DateTime Stamp { get; set; }

            /// <summary>Reads the file; a row that is not a range with a country throws FormatException.</summary>
            public static Ip2LocDb Load(string path, DateTime stamp)
            {
                var rows = new List<string[]>();
                foreach (var line in File.ReadLines(path))
                {
                    var text = line.Trim();
                    if (text.Length == 0)
                        continue;
                    var fields = text.StartsWith("\"") && text.EndsWith("\"") && text.Length > 1
                        ? text.Substring(1, text.Length - 2).Split(new[] { "\",\"" }, StringSplitOptions.None)
                        : text.Split(',');
                    if (fields.Length < 4)
                        throw new FormatException(string.Format("Not an IP2Location DB1 row: {0}", line));
                    rows.Add(fields);
                }
                if (rows.Count == 0)
                    throw new FormatException(string.Format("No address ranges in {0}", path));

                var res = new Ip2LocDb { Stamp = stamp };
                var from = rows.Select(x => UInt128.Parse(x[0], CultureInfo.InvariantCulture)).ToArray();
                var order = Enumerable.Range(0, rows.Count).OrderBy(x => from[x]).ToArray();
                res._from = order.Select(x => from[x]).ToArray();
                res._to = order.Select(x => UInt128.Parse(rows[x][1], CultureInfo.InvariantCulture)).ToArray();
                res._codes = order.Select(x => rows[x][2]).ToArray();
                res._names = order.Select(x => rows[x][3]).ToArray();
                return res;
            }

            /// <summary>The country of the range that holds the address, or null.</summary>
            public NLInfoTools.Location Find(IPAddress address)
            {
                if (address.IsIPv4MappedToIPv6)
                    address = address.MapToIPv4();
                var bytes = address.GetAddressBytes();
                UInt128 key = address.AddressFamily == AddressFamily.InterNetwork
                    ? BinaryPrimitives.ReadUInt32BigEndian(bytes)
                    : BinaryPrimitives.ReadUInt128BigEndian(bytes);

                int ix = Array.BinarySearch(_from, key);
                if (ix < 0)
                    ix = ~ix - 1;
                if (ix < 0 || key > _to[ix])
                    return null;
                return new NLInfoTools.Location { CountryCode = _codes[ix], Country = _names[ix] };
            }
        }
    }
}
