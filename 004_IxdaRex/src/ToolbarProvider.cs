/*
 * Maps a destination IP address to the local network interface Windows would use to reach it, and
 * declares raw Winsock and IP Helper imports for socket event handling. ClearMenuItem serializes
 * the address into a sockaddr buffer, asks GetBestInterfaceEx for the best interface index, and
 * then matches that index against NetworkInterface.GetAllNetworkInterfaces through SearchBookmark.
 * Results are kept in a static per-address cache guarded by a lock on the dictionary. The static
 * constructor hooks NetworkChange.NetworkAddressChanged so any address change empties the cache,
 * and later lookups query the system again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;

namespace IxdaRex
{
    public static class ToolbarProvider
    {
        /// <summary>
        /// Bit mask handed to WSAEventSelect through DisableDatabase, so values are single bits
        /// that can be OR-ed together.
        /// </summary>
        [Flags]
        public enum ComponentSerializer
        {
            colorInstance = 0,
            nextAddress = 0x00_00_00_01,
            rootNode = 0x00_00_00_02,
            nameAvailable = 0x00_00_00_04,
            queryHandle = 0x00_00_00_08,
            versionHeader = 0x00_00_00_10,
            lastNode = 0x00_00_00_20,
            previousFont = 0x00_00_00_40,
            namesCount = 0x00_00_00_80,
            userDataCollection = 0x00_00_01_00,
            keywordsDisposed = 0x00_00_02_00,

            /// <summary>
            /// 0x3FF sets bits 0 through 9, i.e. every flag above combined (0x001 | 0x002 | ... |
            /// 0x200).
            /// </summary>
            previousQuery = 0x03_FF
        }

        public const int dv = 10035;
        public const int nextAddress = 10054;
        public const int rootNode = 10052;
        public const int nameAvailable = 258;
        /// <summary>
        /// Per-address cache of resolved interfaces, shared by all callers, and emptied whenever
        /// the machine's addresses change.
        /// </summary>
        static Dictionary<IPAddress, NetworkInterface> interfaceCache;

        /// <summary>
        /// Runs once before first use, so the change subscription exists before anything can be
        /// cached.
        /// </summary>
        static ToolbarProvider()
        {
            interfaceCache = new Dictionary<IPAddress, NetworkInterface>();
            NetworkChange.NetworkAddressChanged += PublishGroup;
        }

        static void PublishGroup(object sender, EventArgs e)
        {
            QuoteDrive();
        }

        /// <summary>
        /// Takes the same lock as ClearMenuItem, so a clear cannot interleave with a lookup that is
        /// adding an entry.
        /// </summary>
        public static void QuoteDrive()
        {
            lock (interfaceCache)
            {
                interfaceCache.Clear();
            }
        }

        /// <summary>
        /// Returns the cached interface when present; otherwise resolves it and caches it. The lock
        /// stays held across the native call and the interface enumeration, so concurrent lookups
        /// run one at a time.
        /// </summary>
        public static NetworkInterface ClearMenuItem(IPAddress address)
        {
            lock (interfaceCache)
            {
                if (interfaceCache.TryGetValue(address, out var cachedInterface))
                { 
                    return cachedInterface;
                }

                int flags;
                // Port 0 is used because only the address matters for routing; flags receives the
                // best interface index, and a nonzero return value is a Win32 error code.
                int indexFromMask = NavigateControl(new IPEndPoint(address, 0).IncreasePlugin(), out flags);

                if (indexFromMask != 0)
                    throw new System.ComponentModel.Win32Exception(indexFromMask);

                // flags holds an interface index, not a bit set; SearchBookmark compares it
                // against each interface's index.
                NetworkInterface @interface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.SearchBookmark(flags));

                // A failed lookup throws and is not cached, so the next call for the same address
                // tries again.
                if (@interface == null)
                    throw new Exception($"Could not find the network interface");

                interfaceCache.Add(address, @interface);

                return @interface;
            }
        }

        /// <summary>
        /// First reads a non-public Index member through ExposedObject's dynamic reflection. If
        /// that throws for any reason, it falls back to the public IPv4 index, then the IPv6 index.
        /// It returns false when neither protocol is supported.
        /// </summary>
        public static bool SearchBookmark(this NetworkInterface networkInterface, int index)
        {
            try
            {
                dynamic @interface = ExposedObject.Exposed.From(networkInterface);
                return @interface.Index == index;
            }
            catch (Exception)
            {
                if (networkInterface.Supports(NetworkInterfaceComponent.IPv4) && networkInterface.GetIPProperties().GetIPv4Properties().Index == index)
                    return true;
                if (networkInterface.Supports(NetworkInterfaceComponent.IPv6))
                    return networkInterface.GetIPProperties().GetIPv6Properties().Index == index;

                return false;
            }
        }

        /// <summary>
        /// Copies the endpoint's serialized socket address byte by byte into a plain array, the
        /// form GetBestInterfaceEx expects for its destination argument.
        /// </summary>
        public static byte[] IncreasePlugin(this IPEndPoint endPoint)
        {
            SocketAddress locals = endPoint.Serialize();
            return Enumerable.Range(0, locals.Size).Select(x => locals[x]).ToArray();
        }

        public static int ResolveBitmap(this Socket socket, byte[] buffer, out IPAddress address, out ushort port)
        {
            return CoreLib.TemplateTable.FindAction(socket.Handle, socket.AddressFamily, buffer, out address, out port);
        }

        /// <summary>
        /// Native Windows entry points; the method names here differ from the exported names given
        /// in EntryPoint.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi", EntryPoint = "GetBestInterfaceEx", SetLastError = true)]
        internal static extern int NavigateControl(byte[] destinationAddress, out int bestInterfaceIndex);
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "select")]
        public static extern int AllocateFile(int socketCount, ref ActionScope readSockets, ref ActionScope writeSockets, ref ActionScope errorSockets, ref ConnectionStack timeout);
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSAAsyncSelect")]
        public static extern int FindXmlFile(IntPtr socket, IntPtr windowHandle, int message, int events);
        /// <summary>
        /// networkEvents takes ComponentSerializer flags as the event mask for the socket.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSAEventSelect")]
        public static extern System.Net.Sockets.SocketError DisableDatabase([System.Runtime.InteropServices.In] IntPtr socket, [System.Runtime.InteropServices.In] IntPtr eventHandle, [System.Runtime.InteropServices.In] ComponentSerializer networkEvents);
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSACreateEvent")]
        public static extern IntPtr UncheckPane();
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSAWaitForMultipleEvents")]
        public static extern uint QuoteBookmark(uint eventCount, IntPtr[] events, int waitAll, uint timeout, int alertable);
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSAGetLastError")]
        public static extern int UnregisterPlugin();
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSASetEvent")]
        public static extern bool FindAssistant(IntPtr eventHandle);
        [System.Runtime.InteropServices.DllImport("ws2_32", EntryPoint = "WSAResetEvent")]
        public static extern bool CloseComponent(IntPtr eventHandle);
    }
}
