/*
 * Declares P/Invoke bindings for BSD-style socket calls, with one set from ws2_32 (Winsock) and a
 * parallel set from libc. Wrappers choose one set at run time from two flags that ConnectionSite
 * supplies once, when the type initializes. The code covers opening ICMP sockets, setting options,
 * sending, receiving with address structs chosen by address family and platform, closing,
 * byte-order conversion, and the offset where echo fields begin in received ICMP packets. Each
 * import sets SetLastError, so Marshal.GetLastWin32Error can read the native error code after a
 * failed call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CoreLib
{
    public static class TemplateTable
    {
        /// <summary>
        /// Winsock entry points. The names match the POSIX calls, except closesocket, which takes
        /// the place of close.
        /// </summary>
        const string ws2_32 = "ws2_32";

        [DllImport(ws2_32, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr PublishGroup(AddressFamily colorInstance, SocketType nextAddress, ProtocolType rootNode);

        /// <summary>
        /// Integer overload of socket, so callers can pass family, type and protocol numbers that
        /// are not members of the .NET enums.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr PublishGroup(int colorInstance, int nextAddress, int rootNode);

        /// <summary>
        /// setsockopt(socket, level, name, value, length). The value goes by reference and the last
        /// argument gives its byte length. The three overloads differ only in whether level and
        /// name are typed enums or raw ints.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int QuoteDrive(IntPtr colorInstance, SocketOptionLevel nextAddress, SocketOptionName rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(ws2_32, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int QuoteDrive(IntPtr colorInstance, SocketOptionLevel nextAddress, int rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(ws2_32, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int QuoteDrive(IntPtr colorInstance, int nextAddress, int rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(ws2_32, EntryPoint = "closesocket", SetLastError = true)]
        public static extern int NavigateControl(IntPtr colorInstance);

        [DllImport(ws2_32, EntryPoint = "send", SetLastError = true)]
        public static extern int AllocateFile(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable);

        /// <summary>
        /// On the Winsock side, StubType is the IPv4 address struct and AspectTree the IPv6 one, as
        /// RegisterComponent and FindAction use them. The last argument is the struct's byte
        /// length.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "sendto", SetLastError = true)]
        public static extern int FindXmlFile(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref StubType queryHandle, int versionHeader);

        [DllImport(ws2_32, EntryPoint = "sendto", SetLastError = true)]
        public static extern int FindXmlFile(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref AspectTree queryHandle, int versionHeader);

        /// <summary>
        /// recvfrom fills the buffer and the sender address. The length argument goes by reference:
        /// it is read as the buffer size and overwritten with the actual address length.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int DisableDatabase(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref AspectTree queryHandle, ref int versionHeader);

        [DllImport(ws2_32, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int DisableDatabase(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref StubType queryHandle, ref int versionHeader);

        [DllImport(ws2_32, EntryPoint = "recvmsg", SetLastError = true)]
        public static extern int UncheckPane(IntPtr colorInstance, ref SelectionStack nextAddress, int rootNode);

        /// <summary>
        /// bind overloads take the address length either by reference or by value, so each pairs
        /// with either a ref length or a plain int.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "bind", SetLastError = true)]
        public static extern int QuoteBookmark(IntPtr colorInstance, ref StubType nextAddress, ref int rootNode);

        [DllImport(ws2_32, EntryPoint = "bind", SetLastError = true)]
        public static extern int QuoteBookmark(IntPtr colorInstance, ref StubType nextAddress, int rootNode);

        [DllImport(ws2_32, EntryPoint = "bind", SetLastError = true)]
        public static extern int QuoteBookmark(IntPtr colorInstance, ref AspectTree nextAddress, ref int rootNode);

        [DllImport(ws2_32, EntryPoint = "bind", SetLastError = true)]
        public static extern int QuoteBookmark(IntPtr colorInstance, ref AspectTree nextAddress, int rootNode);

        /// <summary>
        /// getsockname writes the bound local address into the struct and updates the length
        /// through the reference.
        /// </summary>
        [DllImport(ws2_32, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int UnregisterPlugin(IntPtr colorInstance, ref StubType nextAddress, ref int rootNode);

        [DllImport(ws2_32, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int UnregisterPlugin(IntPtr colorInstance, ref AspectTree nextAddress, ref int rootNode);

        [DllImport(ws2_32, EntryPoint = "connect", SetLastError = true)]
        public static extern int FindAssistant(IntPtr colorInstance, ref StubType nextAddress, int rootNode);

        [DllImport(ws2_32, EntryPoint = "connect", SetLastError = true)]
        public static extern int FindAssistant(IntPtr colorInstance, ref AspectTree nextAddress, int rootNode);

        /// <summary>
        /// libc entry points that mirror the Winsock set. ConnectionSet is the IPv4 address struct
        /// and DatabaseFactory the IPv6 one.
        /// </summary>
        const string libc = "libc";

        [DllImport(libc, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr CloseComponent(AddressFamily colorInstance, SocketType nextAddress, ProtocolType rootNode);

        [DllImport(libc, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr CloseComponent(int colorInstance, int nextAddress, int rootNode);

        [DllImport(libc, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int ClearMenuItem(IntPtr colorInstance, SocketOptionLevel nextAddress, SocketOptionName rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(libc, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int ClearMenuItem(IntPtr colorInstance, SocketOptionLevel nextAddress, int rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(libc, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int ClearMenuItem(IntPtr colorInstance, int nextAddress, int rootNode, ref int nameAvailable, int queryHandle);

        [DllImport(libc, EntryPoint = "close", SetLastError = true)]
        public static extern int SearchBookmark(IntPtr colorInstance);

        [DllImport(libc, EntryPoint = "send", SetLastError = true)]
        public static extern int IncreasePlugin(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable);

        [DllImport(libc, EntryPoint = "sendto", SetLastError = true)]
        public static extern int ResolveBitmap(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref ConnectionSet queryHandle, int versionHeader);

        [DllImport(libc, EntryPoint = "sendto", SetLastError = true)]
        public static extern int ResolveBitmap(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref DatabaseFactory queryHandle, int versionHeader);

        [DllImport(libc, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int ClearIcon(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref DatabaseFactory queryHandle, ref int versionHeader);

        [DllImport(libc, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int ClearIcon(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable, ref ConnectionSet queryHandle, ref int versionHeader);

        [DllImport(libc, EntryPoint = "recvmsg", SetLastError = true)]
        public static extern int DeleteVector(IntPtr colorInstance, ref SelectionStack nextAddress, int rootNode);

        [DllImport(libc, EntryPoint = "bind", SetLastError = true)]
        public static extern int SaveServer(IntPtr colorInstance, ref ConnectionSet nextAddress, ref int rootNode);

        [DllImport(libc, EntryPoint = "bind", SetLastError = true)]
        public static extern int SaveServer(IntPtr colorInstance, ref ConnectionSet nextAddress, int rootNode);

        [DllImport(libc, EntryPoint = "bind", SetLastError = true)]
        public static extern int SaveServer(IntPtr colorInstance, ref DatabaseFactory nextAddress, ref int rootNode);

        [DllImport(libc, EntryPoint = "bind", SetLastError = true)]
        public static extern int SaveServer(IntPtr colorInstance, ref DatabaseFactory nextAddress, int rootNode);

        [DllImport(libc, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int SaveTextFile(IntPtr colorInstance, ref ConnectionSet nextAddress, ref int rootNode);

        [DllImport(libc, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int SaveTextFile(IntPtr colorInstance, ref DatabaseFactory nextAddress, ref int rootNode);

        [DllImport(libc, EntryPoint = "connect", SetLastError = true)]
        public static extern int FormatImage(IntPtr colorInstance, ref ConnectionSet nextAddress, int rootNode);

        [DllImport(libc, EntryPoint = "connect", SetLastError = true)]
        public static extern int FormatImage(IntPtr colorInstance, ref DatabaseFactory nextAddress, int rootNode);

        /// <summary>
        /// strerror returns a pointer to the C message text for an errno value. ThrowOnError reads
        /// it.
        /// </summary>
        [DllImport(libc, EntryPoint = "strerror", SetLastError = true)]
        public static extern IntPtr SelectMenuItem(int colorInstance);

        /// <summary>
        /// Both flags are read from ConnectionSite once. The simple wrappers below test only
        /// useWinsock and call libc whenever it is false. FindAction, RegisterComponent,
        /// CloseServer and IncreasePane test useLibc first and throw NotImplementedException when
        /// neither flag is set.
        /// </summary>
        private static readonly bool useWinsock = ConnectionSite.PublishGroup;
        private static readonly bool useLibc = ConnectionSite.AllocateFile;

        /// <summary>
        /// When the libc flag is set, the raw value 30 is used as the IPv6 family in place of the
        /// .NET InterNetworkV6 value. IncreasePane passes this family to socket.
        /// </summary>
        private static readonly AddressFamily icmpV6AddressFamily = ConnectionSite.AllocateFile ? (AddressFamily)30 : AddressFamily.InterNetworkV6;
        /// <summary>
        /// Dgram when the libc flag is set, Raw otherwise.
        /// </summary>
        private static readonly SocketType defaultSocketType = ConnectionSite.AllocateFile ? SocketType.Dgram : SocketType.Raw;

        /// <summary>
        /// Opens a socket through libc or Winsock and returns the native handle unchanged, with no
        /// error check. Callers must test it for -1 themselves.
        /// </summary>
        public static IntPtr FreeSelection(AddressFamily colorInstance, SocketType nextAddress, ProtocolType rootNode)
        {
            if (!useWinsock)
            {
                return CloseComponent(colorInstance, nextAddress, rootNode);
            }
            else
            {
                return PublishGroup(colorInstance, nextAddress, rootNode);
            }
        }

        public static IntPtr FreeSelection(int colorInstance, int nextAddress, int rootNode)
        {
            if (!useWinsock)
            {
                return CloseComponent(colorInstance, nextAddress, rootNode);
            }
            else
            {
                return PublishGroup(colorInstance, nextAddress, rootNode);
            }
        }

        /// <summary>
        /// setsockopt dispatch. Returns the native result unchanged: 0 on success, -1 on failure
        /// with the cause in the last error.
        /// </summary>
        public static int GenerateEditor(IntPtr colorInstance, SocketOptionLevel nextAddress, SocketOptionName rootNode, ref int nameAvailable, int queryHandle)
        {
            if (!useWinsock)
            {
                return ClearMenuItem(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
            else
            {
                return QuoteDrive(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
        }

        public static int GenerateEditor(IntPtr colorInstance, SocketOptionLevel nextAddress, int rootNode, ref int nameAvailable, int queryHandle)
        {
            if (!useWinsock)
            {
                return ClearMenuItem(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
            else
            {
                return QuoteDrive(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
        }

        public static int GenerateEditor(IntPtr colorInstance, int nextAddress, int rootNode, ref int nameAvailable, int queryHandle)
        {
            if (!useWinsock)
            {
                return ClearMenuItem(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
            else
            {
                return QuoteDrive(colorInstance, nextAddress, rootNode, ref nameAvailable, queryHandle);
            }
        }

        /// <summary>
        /// Closes the handle with close on libc or closesocket on Winsock.
        /// </summary>
        public static int EnableVector(IntPtr colorInstance)
        {
            if (!useWinsock)
            {
                return SearchBookmark(colorInstance);
            }
            else
            {
                return NavigateControl(colorInstance);
            }
        }

        /// <summary>
        /// send dispatch. Returns the byte count sent, or -1 on failure.
        /// </summary>
        public static int GenerateServer(IntPtr colorInstance, byte[] nextAddress, int rootNode, int nameAvailable)
        {
            if (!useWinsock)
            {
                return IncreasePlugin(colorInstance, nextAddress, rootNode, nameAvailable);
            }
            else
            {
                return AllocateFile(colorInstance, nextAddress, rootNode, nameAvailable);
            }
        }

        /// <summary>
        /// recvmsg dispatch. The message header is passed by reference so the native call can
        /// update it.
        /// </summary>
        public static int DisposeProcess(IntPtr colorInstance, ref SelectionStack nextAddress, int rootNode)
        {
            if (!useWinsock)
            {
                return DeleteVector(colorInstance, ref nextAddress, rootNode);
            }
            else
            {
                return UncheckPane(colorInstance, ref nextAddress, rootNode);
            }
        }

        /// <summary>
        /// Reverses the byte order on little-endian hosts, so 0x01020304 becomes 0x04030201; on
        /// big-endian hosts the value comes back unchanged. The round trip through int keeps the
        /// bit pattern of the 32-bit value.
        /// </summary>
        public static uint DeleteBitmap(uint colorInstance)
        {
            return (uint)IPAddress.HostToNetworkOrder((int)colorInstance);
        }

        /// <summary>
        /// Returns a 2-byte big-endian encoding on little-endian hosts. For 0x1234, GetBytes gives
        /// {0x34, 0x12} and the swap gives {0x12, 0x34}. The ushort cast drops the high bits, so
        /// 0x12345 encodes as 0x2345.
        /// </summary>
        public static byte[] ListDevice(int colorInstance)
        {
            byte[] highEndian = BitConverter.GetBytes((ushort)colorInstance);
            byte[] bigEndian = ToolbarQueue.PublishGroup(sizeof(ushort));

            // Swapping the two host-order bytes gives network order only because GetBytes follows
            // host endianness.
            bigEndian[0] = highEndian[1];
            bigEndian[1] = highEndian[0];

            return bigEndian;
        }

        /// <summary>
        /// Does nothing for zero or positive results. A negative result throws with the caller's
        /// name, supplied by CallerMemberName, the last native error code, and the strerror text.
        /// When strerror returns a null pointer, fallback text from ViewTree replaces the message.
        /// </summary>
        private static void ThrowOnError(int result, [CallerMemberName] string callerName = "")
        {
            if (result < 0)
            {
                int errorCode = Marshal.GetLastWin32Error();
                IntPtr messagePointer = SelectMenuItem(errorCode);
                string message = OutlineTree.PublishGroup(messagePointer, IntPtr.Zero) ? ViewTree.PublishGroup(56862) : Marshal.PtrToStringAuto(messagePointer);
                throw new Exception(String.Format(ViewTree.PublishGroup(56895), callerName, errorCode, message));
            }
        }

        /// <summary>
        /// Receives one datagram into rootNode and reports the sender's address and port. IPv4
        /// takes the InterNetwork branch and every other family takes the IPv6 branch. Each branch
        /// builds the platform's address struct, initializes it through a helper, calls recvfrom,
        /// and converts the struct to MenuService to extract the port and IP.
        /// </summary>
        public static int FindAction(IntPtr colorInstance, AddressFamily nextAddress, byte[] rootNode, out IPAddress nameAvailable, out ushort queryHandle)
        {
            int returnValue;
            MenuService result;
            if (nextAddress == AddressFamily.InterNetwork)
            {
                if (useLibc)
                {
                    ConnectionSet local_eaddr = default;
                    GroupManager.PublishGroup(ref local_eaddr);
                    // The address length is a static field passed by reference, so recvfrom
                    // overwrites shared state that every later call on this path reuses.
                    // Concurrent receives share that field.
                    returnValue = ClearIcon(colorInstance, rootNode, (int)ClientStack.PublishGroup(rootNode), 0, ref local_eaddr, ref ConnectionSet.colorInstance);
                    result = (MenuService)local_eaddr;
                }
                else if (useWinsock)
                {
                    StubType local_eaddr = default;
                    FunctionManager.PublishGroup(ref local_eaddr);
                    returnValue = DisableDatabase(colorInstance, rootNode, (int)ClientStack.PublishGroup(rootNode), 0, ref local_eaddr, ref ConnectionSet.colorInstance);
                    result = (MenuService)local_eaddr;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else
            {
                if (useLibc)
                {
                    DatabaseFactory local_eaddr = default;
                    ServerTree.PublishGroup(ref local_eaddr);
                    returnValue = ClearIcon(colorInstance, rootNode, (int)ClientStack.PublishGroup(rootNode), 0, ref local_eaddr, ref DatabaseFactory.colorInstance);
                    result = (MenuService)local_eaddr;
                }
                else if (useWinsock)
                {
                    AspectTree local_eaddr = default;
                    SolutionStream.PublishGroup(ref local_eaddr);
                    // The Winsock IPv6 path passes the length field of the libc IPv6 struct,
                    // DatabaseFactory, not one of its own.
                    returnValue = DisableDatabase(colorInstance, rootNode, (int)ClientStack.PublishGroup(rootNode), 0, ref local_eaddr, ref DatabaseFactory.colorInstance);
                    result = (MenuService)local_eaddr;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            // The out values come from the struct even when returnValue is -1, so callers must
            // check the return value before using them.
            queryHandle = result.QuoteDrive();
            nameAvailable = result.PublishGroup();

            return returnValue;
        }

        /// <summary>
        /// Sends the whole buffer to rootNode with flags 0 and returns the sendto result. The
        /// family comes from the explicit argument or, when that is null, from the address itself.
        /// Only IPv4 and IPv6 are accepted; any other family throws NotSupportedException.
        /// </summary>
        public static int RegisterComponent(IntPtr colorInstance, byte[] nextAddress, IPAddress rootNode, AddressFamily? nameAvailable = null)
        {
            AddressFamily family = nameAvailable ?? rootNode.AddressFamily;

            if (family == AddressFamily.InterNetwork)
            {
                if (useLibc)
                {
                    var tempVal = new ConnectionSet(rootNode);
                    return ResolveBitmap(colorInstance, nextAddress, (int)ClientStack.PublishGroup(nextAddress), 0, ref tempVal, ConnectionSet.colorInstance);
                }
                else if (useWinsock)
                {
                    var tempVal = new StubType(rootNode);
                    return FindXmlFile(colorInstance, nextAddress, (int)ClientStack.PublishGroup(nextAddress), 0, ref tempVal, StubType.colorInstance);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else if (family == AddressFamily.InterNetworkV6)
            {
                if (useLibc)
                {
                    var tempVal = new DatabaseFactory(rootNode);
                    return ResolveBitmap(colorInstance, nextAddress, (int)ClientStack.PublishGroup(nextAddress), 0, ref tempVal, DatabaseFactory.colorInstance);
                }
                else if (useWinsock)
                {
                    var tempVal = new AspectTree(rootNode);
                    return FindXmlFile(colorInstance, nextAddress, (int)ClientStack.PublishGroup(nextAddress), 0, ref tempVal, AspectTree.colorInstance);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Opens an IPv4 ICMP socket. On libc, a Raw request that returns -1 is retried once as
        /// Dgram. The recursion stops there because the retry's type is not Raw. Winsock has no
        /// fallback, and a failed handle goes back to the caller.
        /// </summary>
        public static IntPtr CloseServer(SocketType colorInstance = SocketType.Raw)
        {
            IntPtr result;

            if (useLibc)
            {
                result = CloseComponent(AddressFamily.InterNetwork, colorInstance, ProtocolType.Icmp);

                if (colorInstance == SocketType.Raw && result.ToInt64() == -1)
                {
                    return CloseServer(SocketType.Dgram);
                }
            }
            else if (useWinsock)
            {
                result = PublishGroup(AddressFamily.InterNetwork, colorInstance, ProtocolType.Icmp);
            }
            else
            {
                throw new NotImplementedException();
            }

            return result;
        }

        /// <summary>
        /// Works like CloseServer for ICMPv6, using the platform-dependent icmpV6AddressFamily: raw
        /// first, then one Dgram retry on libc.
        /// </summary>
        public static IntPtr IncreasePane(SocketType colorInstance = SocketType.Raw)
        {
            IntPtr result;

            if (useLibc)
            {
                result = CloseComponent(icmpV6AddressFamily, colorInstance, ProtocolType.IcmpV6);

                if (colorInstance == SocketType.Raw && result.ToInt64() == -1)
                {
                    return IncreasePane(SocketType.Dgram);
                }
            }
            else if (useWinsock)
            {
                result = PublishGroup(icmpV6AddressFamily, colorInstance, ProtocolType.IcmpV6);
            }
            else
            {
                throw new NotImplementedException();
            }

            return result;
        }

        /// <summary>
        /// Where the echo fields start in a received IPv4 packet: an echo reply follows the 20-byte
        /// IP header; an error such as time exceeded quotes the original packet, which puts them
        /// 48 bytes in.
        /// </summary>
        public static short AttachReference(IcmpProtocol.Icmpv4Type colorInstance)
        {
            // Every type other than EchoReply, including unrecognised values, maps to 48.
            return colorInstance switch
            {
                IcmpProtocol.Icmpv4Type.EchoReply => 20,
                _ => 48,
            };
        }

        /// <summary>
        /// Gives the echo-field offset for ICMPv6 replies. Types 1 to 4 are the ICMPv6 error
        /// messages, which quote the original packet, so they map to 48. Types 128 and 129, echo
        /// request and reply, map to 0, so their fields start at the beginning of the buffer. All
        /// other values also map to 48.
        /// </summary>
        public static short SplitPage(IcmpProtocol.Icmpv6Type colorInstance)
        {
            return (byte)colorInstance switch
            {
                >= 1 and <= 4 => 48,
                128 or 129 => 0,
                _ => 48,
            };
        }
    }
}
