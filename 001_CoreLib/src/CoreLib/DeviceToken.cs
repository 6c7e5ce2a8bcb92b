/*
 * Resolves addresses to host names through the native Winsock GetNameInfoW call, and host names to
 * addresses through Dns. Before each reverse lookup, EnsureWinsockInitialized starts Winsock once
 * per process, guarded by a static flag and a lock. DisableDatabase then serializes the address to
 * socket-address bytes, asks Winsock for the name, and either returns null or throws on failure.
 * PublishGroup wraps that single name in an array, while QuoteDrive filters forward-lookup results
 * by address family.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CoreLib
{
    public class DeviceToken : FormEventArgs, ControlList, IDisposable
    {
        /// <summary>
        /// Sequential layout passed to WSAStartup; the field order and the SizeConst lengths of the
        /// two inline strings decide where each native field lands, so they must not be reordered.
        /// </summary>
        struct WsaData
        {
            internal short Version;
            internal short HighVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            internal string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            internal string SystemStatus;
            internal short MaxSockets;
            internal short MaxUdpDatagram;
            internal IntPtr VendorInfo;
        }

        /// <summary>
        /// Bit values for the flags argument of GetNameInfo; they can be combined.
        /// </summary>
        [FlagsAttribute]
        enum NameInfoFlags
        {
            NoFqdn = 0x1,
            NumericHost = 0x2,
            NameRequired = 0x4,
            NumericService = 0x8,
            Datagram = 0x10
        }

        [DllImport("ws2_32.dll", EntryPoint = "GetNameInfoW", CharSet = CharSet.Unicode, SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern SocketError GetNameInfo(
            [In]     byte[]        socketAddress,
            [In]     int           socketAddressLength,
            [Out]    StringBuilder hostName,
            [In]     int           hostNameLength,
            [Out]    StringBuilder serviceName,
            [In]     int           serviceNameLength,
            [In]     int           flags);

        /// <summary>
        /// Must succeed before GetNameInfo is called, which is why DisableDatabase goes through
        /// EnsureWinsockInitialized first.
        /// </summary>
        [DllImport("ws2_32.dll", EntryPoint = "WSAStartup", CharSet = CharSet.Ansi, SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern SocketError WsaStartup(
            [In] short versionRequested,
            out WsaData wsaData);

        /// <summary>
        /// Shared instance; instances keep no fields of their own, so one can serve every caller.
        /// </summary>
        public static readonly DeviceToken colorInstance = new DeviceToken();
        static bool initialized = false;
        static Object initLock = new Object();

        static void EnsureWinsockInitialized()
        {
            // Once the flag is set, calls skip the lock. The flag is written only after WSAStartup
            // succeeds, so a failed start throws and a later call tries again.
            if (!Volatile.Read(ref initialized))
            {
                // Initialize Winsock
                lock (initLock)
                {
                    WsaData wsaData = new WsaData();
                    // 0x0202 requests Winsock version 2.2.
                    SocketError error = WsaStartup(0x0202, out wsaData);
                    if (error != SocketError.Success)
                    {
                        throw new Exception(ActivityHelper.PublishGroup(ViewTree.PublishGroup(79692), error));
                    }

                    // Ensure that initialization takes place before writing to variable
                    Volatile.Write(ref initialized, true);
                }
            }
        }

        /// <summary>
        /// Reverse-resolves an address to a host name. On failure returns null, or throws when requested.
        /// </summary>
        public String DisableDatabase(IPAddress address, bool throwOnError)
        {
            long start = QueueProvider.GetAbsoluteTime();

            // 4 equals NameInfoFlags.NameRequired, so an address with no registered name fails
            // rather than coming back as numeric text.
            int flags = 4;

            EnsureWinsockInitialized(); // Ensure WinSock is initialized.

            // Port 0 is arbitrary here; only the address part of the serialized socket address
            // matters to the lookup.
            SocketAddress socketAddress = new IPEndPoint(address, 0).Serialize();

            StringBuilder sb = new StringBuilder(1025);

            // The copy loop below needs the returned array to hold at least Size bytes.
            byte[] addressBytes = ToolbarQueue.PublishGroup(socketAddress.Size);
            for (int i = 0; i < socketAddress.Size; ++i)
            {
                addressBytes[i] = socketAddress[i];
            }

            // No service buffer is given, so only the host name is resolved into sb, limited to
            // its capacity.
            SocketError error = GetNameInfo(addressBytes, socketAddress.Size, sb, sb.Capacity, null, 0, flags);
            if (error != SocketError.Success)
            {
                if (throwOnError)
                {
                    throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(79757), error.ToString()));
                }
                return null;
            }
            var hostname = sb.ToString();

            return hostname;
        }

        /// <summary>
        /// Resolves a host name and keeps only the addresses of the given family, or all of them when the family is unspecified.
        /// </summary>
        public IPAddress[] QuoteDrive(String hostName, AddressFamily family)
        {
            // For example, InterNetwork keeps only IPv4 results, while Unspecified keeps every
            // address returned.
            return Dns.GetHostAddresses(hostName).Where(address => address.AddressFamily == family || family == AddressFamily.Unspecified).ToArray();
        }

        public string[] PublishGroup(IPAddress address, bool throwOnError)
        {
            var result = QueueTree.PublishGroup(1);
            // May store null when the lookup fails and throwOnError is false.
            result[0] = DisableDatabase(address, throwOnError);
            return result;
        }

        public void Dispose() { }
    }
}
