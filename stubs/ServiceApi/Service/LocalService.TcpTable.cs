// Stand-in for the service's driver (not rebuilt): this machine's TCP table with the owning
// process of each socket, read from Windows (GetExtendedTcpTable) or from Linux's /proc, and on
// Windows the dropping of a connection (SetTcpEntry).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        /// <summary>A socket of this machine's TCP table; Pid is 0 when its process is unknown.</summary>
        internal struct TcpRow
        {
            public IPEndPoint Local;
            public IPEndPoint Remote;
            public TcpState State;
            public uint Pid;
        }

        /// <summary>This machine's TCP sockets (IPv4 and IPv6) with their owning process ids.</summary>
        internal static List<TcpRow> ReadTcpRows()
        {
            var res = new List<TcpRow>();
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    ReadWindowsTable(AddressFamily.InterNetwork, res);
                    ReadWindowsTable(AddressFamily.InterNetworkV6, res);
                }
                else if (File.Exists("/proc/net/tcp"))
                {
                    ReadProcTable(res);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return res;
        }

        /// <summary>The executable of a process, or null when it can't be read.</summary>
        internal static string ProcessPath(uint pid)
        {
            if (pid == 0)
                return null;
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using (var process = Process.GetProcessById((int)pid))
                        return process.MainModule?.FileName;
                }
                return new FileInfo("/proc/" + pid + "/exe").LinkTarget;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception
                || ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
            {
                return null;
            }
        }

        #region Windows

        private const int TcpTableOwnerPidAll = 5;
        private const int ErrorInsufficientBuffer = 122;

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetExtendedTcpTable(IntPtr table, ref int size, bool order, int af, int tableClass, int reserved);

        /// <summary>
        /// Reads MIB_TCPTABLE_OWNER_PID (rows of state, local address, local port, remote address,
        /// remote port, pid) or MIB_TCP6TABLE_OWNER_PID (rows of local address, scope id, local
        /// port, remote address, scope id, remote port, state, pid).
        /// </summary>
        private static void ReadWindowsTable(AddressFamily family, List<TcpRow> res)
        {
            bool v6 = family == AddressFamily.InterNetworkV6;
            int size = 0;
            int rc = GetExtendedTcpTable(IntPtr.Zero, ref size, false, (int)family, TcpTableOwnerPidAll, 0);
            IntPtr buf = IntPtr.Zero;
            try
            {
                while (rc == ErrorInsufficientBuffer)
                {
                    Marshal.FreeHGlobal(buf);
                    buf = Marshal.AllocHGlobal(size);
                    rc = GetExtendedTcpTable(buf, ref size, false, (int)family, TcpTableOwnerPidAll, 0);
                }
                if (rc != 0)
                    return;
                var data = new byte[size];
                Marshal.Copy(buf, data, 0, size);
                int count = BitConverter.ToInt32(data, 0);
                int rowSize = v6 ? 56 : 24;
                for (int i = 0; i < count; i++)
                {
                    int o = 4 + i * rowSize;
                    if (v6)
                    {
                        res.Add(new TcpRow
                        {
                            Local = new IPEndPoint(new IPAddress(data.AsSpan(o, 16), BitConverter.ToUInt32(data, o + 16)), WindowsPort(data, o + 20)),
                            Remote = new IPEndPoint(new IPAddress(data.AsSpan(o + 24, 16), BitConverter.ToUInt32(data, o + 40)), WindowsPort(data, o + 44)),
                            State = (TcpState)BitConverter.ToInt32(data, o + 48),
                            Pid = BitConverter.ToUInt32(data, o + 52)
                        });
                    }
                    else
                    {
                        res.Add(new TcpRow
                        {
                            State = (TcpState)BitConverter.ToInt32(data, o),
                            Local = new IPEndPoint(new IPAddress(data.AsSpan(o + 4, 4)), WindowsPort(data, o + 8)),
                            Remote = new IPEndPoint(new IPAddress(data.AsSpan(o + 12, 4)), WindowsPort(data, o + 16)),
                            Pid = BitConverter.ToUInt32(data, o + 20)
                        });
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        private const uint MibTcpStateDeleteTcb = 12;

        /// <summary>MIB_TCPROW: the addresses as in memory (network order), the ports as WindowsPort reads them.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MibTcpRow
        {
            public uint State;
            public uint LocalAddr;
            public uint LocalPort;
            public uint RemoteAddr;
            public uint RemotePort;
        }

        [DllImport("iphlpapi.dll")]
        private static extern int SetTcpEntry(ref MibTcpRow row);

        /// <summary>
        /// Asks Windows to drop an IPv4 connection (SetTcpEntry with MIB_TCP_STATE_DELETE_TCB,
        /// which needs administrator rights). Listeners, IPv6, other systems and a refusal leave
        /// the socket as it is.
        /// </summary>
        internal static void DeleteTcpConnection(ConnectionNode node)
        {
            if (!OperatingSystem.IsWindows() || node.RemoteAddress == null || node.LocalAddress == null)
                return;
            var local = node.LocalAddress.ToSystemNetAddress();
            var remote = node.RemoteAddress.ToSystemNetAddress();
            if (local.AddressFamily != AddressFamily.InterNetwork || remote.AddressFamily != AddressFamily.InterNetwork)
                return;
            var row = new MibTcpRow
            {
                State = MibTcpStateDeleteTcb,
                LocalAddr = BitConverter.ToUInt32(local.GetAddressBytes(), 0),
                LocalPort = (uint)(node.LocalPort >> 8 | (node.LocalPort & 0xFF) << 8),
                RemoteAddr = BitConverter.ToUInt32(remote.GetAddressBytes(), 0),
                RemotePort = (uint)(node.RemotePort >> 8 | (node.RemotePort & 0xFF) << 8)
            };
            SetTcpEntry(ref row);
        }

        /// <summary>A port of the Windows TCP table: network byte order in the low 16 bits.</summary>
        private static int WindowsPort(byte[] data, int offset)
        {
            return data[offset] << 8 | data[offset + 1];
        }

        #endregion

        #region Linux

        /// <summary>The TCP states of /proc/net/tcp ("st", 01 to 0B), in the order of TcpState.</summary>
        private static readonly TcpState[] ProcStates =
        {
            TcpState.Unknown, TcpState.Established, TcpState.SynSent, TcpState.SynReceived, TcpState.FinWait1,
            TcpState.FinWait2, TcpState.TimeWait, TcpState.Closed, TcpState.CloseWait, TcpState.LastAck,
            TcpState.Listen, TcpState.Closing
        };

        /// <summary>
        /// The owning process of each socket inode of the last table read (0 when none was
        /// found); the descriptors are scanned again only when the table holds a new inode.
        /// </summary>
        private static Dictionary<string, uint> _procOwners = new Dictionary<string, uint>();
        private static readonly object ProcOwnersLock = new object();

        /// <summary>
        /// Reads /proc/net/tcp and tcp6 and finds each socket's process by its inode among the
        /// descriptors in /proc/&lt;pid&gt;/fd (only the processes this user may read).
        /// </summary>
        private static void ReadProcTable(List<TcpRow> res)
        {
            var lines = new List<string[]>();
            foreach (var file in new[] { "/proc/net/tcp", "/proc/net/tcp6" })
            {
                if (!File.Exists(file))
                    continue;
                foreach (var line in File.ReadLines(file))
                {
                    var f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length >= 10 && f[0] != "sl")
                        lines.Add(f);
                }
            }

            lock (ProcOwnersLock)
            {
                if (lines.Any(f => !_procOwners.ContainsKey(f[9])))
                {
                    var owners = ReadProcOwners();
                    _procOwners = new Dictionary<string, uint>();
                    foreach (var f in lines)
                    {
                        uint owner;
                        owners.TryGetValue(f[9], out owner);
                        _procOwners[f[9]] = owner;
                    }
                }
                foreach (var f in lines)
                {
                    int st;
                    if (!int.TryParse(f[3], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out st))
                        continue;
                    res.Add(new TcpRow
                    {
                        Local = ProcEndPoint(f[1]),
                        Remote = ProcEndPoint(f[2]),
                        State = st < ProcStates.Length ? ProcStates[st] : TcpState.Unknown,
                        Pid = _procOwners[f[9]]
                    });
                }
            }
        }

        /// <summary>The process of each socket inode in the descriptors this user may read.</summary>
        private static Dictionary<string, uint> ReadProcOwners()
        {
            var owners = new Dictionary<string, uint>();
            foreach (var dir in Directory.EnumerateDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), NumberStyles.None, CultureInfo.InvariantCulture, out pid))
                    continue;
                try
                {
                    foreach (var fd in Directory.EnumerateFiles(dir + "/fd"))
                    {
                        var target = new FileInfo(fd).LinkTarget;
                        if (target != null && target.StartsWith("socket:[", StringComparison.Ordinal))
                            owners[target.Substring(8, target.Length - 9)] = pid;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
            return owners;
        }

        /// <summary>"0100007F:1F90": the address as 32-bit words in host order, the port in hex.</summary>
        private static IPEndPoint ProcEndPoint(string text)
        {
            int colon = text.IndexOf(':');
            var hex = text.Substring(0, colon);
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i += 4)
            {
                uint word = uint.Parse(hex.Substring(i * 2, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                if (BitConverter.IsLittleEndian)
                    word = System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(word);
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(i), word);
            }
            return new IPEndPoint(new IPAddress(bytes), int.Parse(text.Substring(colon + 1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
