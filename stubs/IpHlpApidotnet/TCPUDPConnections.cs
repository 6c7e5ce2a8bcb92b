// Stand-in for the IpHlpApidotnet library (not served by any registry): the IPv4 TCP and UDP
// tables with the owning process of each entry, read from Windows' IP helper API (iphlpapi.dll)
// and polled once a second while auto-refresh runs. Written from the program's calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace IpHlpApidotnet
{
    public enum Protocol
    {
        TCP,
        UDP
    }

    public delegate void ConnectionAddedHandler(object sender, TCPUDPConnection item);

    public delegate void ConnectionPositionHandler(object sender, TCPUDPConnection item, int position);

    /// <summary>
    /// One entry of the TCP or UDP table.
    /// </summary>
    public class TCPUDPConnection
    {
        public Protocol Protocol { get; set; }

        public IPEndPoint Local { get; set; }

        public IPEndPoint Remote { get; set; }

        public int PID { get; set; }

        public string ProcessName { get; set; }

        /// <summary>
        /// The TCP state in capitals (ESTABLISHED, LISTEN, ...); empty for UDP.
        /// </summary>
        public string State { get; set; }

        public DateTime WasActiveAt { get; set; }

        internal string Key => Protocol + " " + Local + " " + Remote + " " + PID;
    }

    /// <summary>
    /// The connections of this machine. A connection seen for the first time is reported as added,
    /// one whose state changed as changed.
    /// </summary>
    public class TCPUDPConnections
    {
        private readonly List<TCPUDPConnection> connections = new List<TCPUDPConnection>();
        private Timer timer;

        public event ConnectionAddedHandler ItemAdded;

        public event ConnectionPositionHandler ItemInserted;

        public event ConnectionPositionHandler ItemChanged;

        public void GetTcpConnections()
        {
            var now = DateTime.Now;
            lock (connections)
            {
                foreach (var connection in ReadTables())
                {
                    connection.WasActiveAt = now;
                    int index = connections.FindIndex(known => known.Key == connection.Key);
                    if (index < 0)
                    {
                        connections.Add(connection);
                        ItemAdded?.Invoke(this, connection);
                    }
                    else if (connections[index].State != connection.State)
                    {
                        connections[index] = connection;
                        ItemChanged?.Invoke(this, connection, index);
                    }
                    else
                    {
                        connections[index].WasActiveAt = now;
                    }
                }
            }
        }

        public void StartAutoRefresh()
        {
            timer ??= new Timer(_ => GetTcpConnections(), null, 1000, 1000);
        }

        public void StopAutoRefresh()
        {
            timer?.Dispose();
            timer = null;
        }

        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;
        private const int UDP_TABLE_OWNER_PID = 1;

        [DllImport("iphlpapi.dll")]
        private static extern uint GetExtendedTcpTable(IntPtr table, ref int size, bool order, int addressFamily, int tableClass, uint reserved);

        [DllImport("iphlpapi.dll")]
        private static extern uint GetExtendedUdpTable(IntPtr table, ref int size, bool order, int addressFamily, int tableClass, uint reserved);

        private static IEnumerable<TCPUDPConnection> ReadTables()
        {
            // MIB_TCPROW_OWNER_PID: state, local address, local port, remote address, remote port, pid.
            foreach (var row in ReadTable(GetExtendedTcpTable, TCP_TABLE_OWNER_PID_ALL, 6))
                yield return new TCPUDPConnection
                {
                    Protocol = Protocol.TCP,
                    State = ((TcpState)row[0]).ToString().ToUpperInvariant(),
                    Local = EndPoint(row[1], row[2]),
                    Remote = EndPoint(row[3], row[4]),
                    PID = row[5],
                    ProcessName = ProcessName(row[5])
                };
            // MIB_UDPROW_OWNER_PID: local address, local port, pid.
            foreach (var row in ReadTable(GetExtendedUdpTable, UDP_TABLE_OWNER_PID, 3))
                yield return new TCPUDPConnection
                {
                    Protocol = Protocol.UDP,
                    State = string.Empty,
                    Local = EndPoint(row[0], row[1]),
                    PID = row[2],
                    ProcessName = ProcessName(row[2])
                };
        }

        private delegate uint TableReader(IntPtr table, ref int size, bool order, int addressFamily, int tableClass, uint reserved);

        /// <summary>
        /// The table's rows as their 32-bit fields: a count, then the rows.
        /// </summary>
        private static List<int[]> ReadTable(TableReader reader, int tableClass, int fields)
        {
            var rows = new List<int[]>();
            int size = 0;
            reader(IntPtr.Zero, ref size, false, AF_INET, tableClass, 0);
            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                if (reader(table, ref size, false, AF_INET, tableClass, 0) != 0)
                    return rows;
                int count = Marshal.ReadInt32(table);
                for (int row = 0; row < count; row++)
                {
                    var values = new int[fields];
                    for (int field = 0; field < fields; field++)
                        values[field] = Marshal.ReadInt32(table, 4 + (row * fields + field) * 4);
                    rows.Add(values);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
            return rows;
        }

        /// <summary>
        /// Addresses are in network order as stored; ports are in network order in the low two bytes.
        /// </summary>
        private static IPEndPoint EndPoint(int address, int port)
        {
            return new IPEndPoint(new IPAddress(BitConverter.GetBytes(address)), ((port & 0xFF) << 8) | ((port >> 8) & 0xFF));
        }

        private static string ProcessName(int pid)
        {
            try
            {
                return Process.GetProcessById(pid).ProcessName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }
    }
}
