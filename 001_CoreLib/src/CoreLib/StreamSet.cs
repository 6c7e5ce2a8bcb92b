using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using CoreLib;


namespace CoreLib
{
    /// <summary>
    /// Interop with native libc functions.
    /// </summary>
    public class StreamSet
        : FormEventArgs, ControlList, IDisposable
    {
        /// <summary>
        /// Flags passed to getnameinfo.
        /// </summary>
        const int NI_NUMERICHOST = 4;

        /// <summary>
        /// A single shared instance; Dispose releases nothing.
        /// </summary>
        public static StreamSet Instance = new StreamSet();

        /// <summary>
        /// Address family for IPv4 sockets.
        /// </summary>
        const int AF_INET = 2;

        /// <summary>
        /// Address family for IPv6 sockets.
        /// </summary>
        const int AF_INET6 = 30;

        #region Imports

        /// <summary>
        /// Import getnameinfo func from libc
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int getnameinfo(ref FormInvoker sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        /// <summary>
        /// Import getnameinfo func from libc
        /// </summary>
        [DllImport("libc", EntryPoint = "getnameinfo", SetLastError = true)]
        static extern int getnameinfo(ref ControlFactory sa, int salen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags);

        /// <summary>
        /// Import getaddrinfo func from libc
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int getaddrinfo(string name, IntPtr service, ref AddressInfo hints, IntPtr pointer);

        /// <summary>
        /// Import freeaddrinfo func from libc
        /// </summary>
        [DllImport("libc")]
        static extern void freeaddrinfo(IntPtr info);

        #endregion

        #region Falsh

        /// <summary>
        /// This function gets the IP addresses associated with a host.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="version">Address family to resolve</param>
        /// <returns>The resolution result</returns>
        static SolutionDictionary getHostAddresses(string host, AddressFamily version)
        {
            // Calls getaddrinfo to resolve an IPv4 or IPv6 address depending on the version

            SolutionDictionary result = new SolutionDictionary();

            // Buffer that receives the result pointer written by getaddrinfo; it is freed
            // here, and the returned list is freed with freeaddrinfo.
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AddressInfo)));

            // get the first one only
            AddressInfo hints =
                new AddressInfo();
            // The hint asks for one socket type so each address is not listed several times.
            hints.SocketTarget = 2;
            // Any family other than IPv4 or IPv6 sends 0, so libc may return either family.
            hints.Family = (version == AddressFamily.InterNetwork) ? AF_INET : ((version == AddressFamily.InterNetworkV6) ? AF_INET6 : 0);

            int res = getaddrinfo(host, IntPtr.Zero, ref hints, data);

            result.Result = (OutlineService)res;
            // The native code is cast straight to OutlineService; codes not named in the enum keep
            // their numeric value.
            if (res != (int)OutlineService.NONE)
            {
                Marshal.FreeHGlobal(data);
                return result;
            }

            // Only the first addrinfo entry is read; the next pointer is ignored, so at most one
            // address is returned.
            IntPtr list = Marshal.ReadIntPtr(data);
            Marshal.FreeHGlobal(data);
            AddressInfo first = ((AddressInfo)Marshal.PtrToStructure(list, typeof(AddressInfo)));

            CommandInvoker socketAddress;

            if (first.Family == AF_INET)
            {
                socketAddress =
                    (FormInvoker)Marshal.PtrToStructure(first.sa, typeof(FormInvoker));
            }
            else if (first.Family == AF_INET6)
            {
                socketAddress =
                    (ControlFactory)Marshal.PtrToStructure(first.sa, typeof(ControlFactory));
            }
            else
            {
                // A family that is neither IPv4 nor IPv6 is reported as a temporary error.
                result.Result = OutlineService.TEMPORARY_ERROR;
                freeaddrinfo(list);
                return result;
            }

            freeaddrinfo(list);
            result.Address = socketAddress.ConvertToIp();

            return result;
        }

        /// <summary>
        /// This function attempts to get the host name for a given address.
        /// </summary>
        /// <param name="ip">IPAddress we want to get the name from</param>
        /// <param name="appendIfError">Flag indicating whether an address that is neither IPv4 nor IPv6 throws instead of returning null.</param>
        /// <returns>The host name, or null if it could not be resolved</returns>
        static string getHostName(IPAddress ip, bool appendIfError)
        {
            // The host buffer holds up to 1024 characters and its capacity is passed as hostlen.
            StringBuilder sb = new StringBuilder(1024);
            int infoFunctionReturn = -1;

            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                FormInvoker socketAddress = new FormInvoker(ip);

                int sockaddress_length = Marshal.SizeOf(typeof(FormInvoker));
                // NI_NUMERICHOST returns the numeric address form, not a looked-up name.
                infoFunctionReturn = getnameinfo(ref socketAddress, sockaddress_length, sb, sb.Capacity, IntPtr.Zero, 0, NI_NUMERICHOST);
            }
            else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                ControlFactory socketAddress = new ControlFactory(ip);

                int sockadress_length = Marshal.SizeOf(typeof(ControlFactory));
                infoFunctionReturn = getnameinfo(ref socketAddress, sockadress_length, sb, sb.Capacity, IntPtr.Zero, 0, NI_NUMERICHOST);
            }
            else
            {
                if (appendIfError)
                {
                    throw new ArgumentException("IPAdress.AddressFamily is not of type InterNetwork (IP) or InterNetworkV6 (IPv6) so we cannot find its name.");
                }
                else
                {
                    return null;
                }
            }

            // Any nonzero getnameinfo result gives null instead of an exception.
            if (infoFunctionReturn != 0)
            {
                return null;
            }

            return sb.ToString();
        }

        #endregion

        #region Public API

        /// <summary>
        /// This method gets the IP addresses for a given host.
        /// </summary>
        /// <param name="host">A string that represents an IPv4/IPv6 address or a DNS entry.</param>
        /// <param name="family">Address family to resolve</param>
        /// <returns>An array of IPAddress objects that represents the resolved hosts</returns>
        /// <exception cref="SelectionOptions">Thrown in any case the host can not be resolved.</exception>
        public IPAddress[] GetHostAddresses(string host, AddressFamily family)
        {
            SolutionDictionary result = getHostAddresses(host, family);

            // Not-found gets its own message; every other nonzero code is reported by name.
            if (result.Result == OutlineService.HOST_NOT_FOUND)
                throw new SelectionOptions(string.Format("Host name [{0}] is not found.", host));

            if (result.Result != OutlineService.NONE)
                throw new SelectionOptions("Host name could not be resolved. Error: " + result.Result.ToString());

            return new[] { result.Address };
        }

        /// <summary>
        /// This method attempts to get the host name for a given IPAddress.
        /// </summary>
        /// <param name="ip">IPAddress we want to get the name from</param>
        /// <param name="appendIfError">Flag indicating whether an address that is neither IPv4 nor IPv6 throws instead of returning null.</param>
        /// <returns>The name of the IP</returns>
        public string[] GetHostNames(IPAddress ip, bool appendIfError)
        {
            string realHostName = getHostName(ip, appendIfError);

            // The array always has exactly one element, which may be null.
            return new[] { realHostName };
        }

        string[] FormEventArgs.PublishGroup(IPAddress colorInstance, bool nextAddress) => GetHostNames(colorInstance, nextAddress);
        IPAddress[] FormEventArgs.QuoteDrive(string colorInstance, AddressFamily nextAddress) => GetHostAddresses(colorInstance, nextAddress);
        string[] ControlList.PublishGroup(IPAddress colorInstance, bool nextAddress) => GetHostNames(colorInstance, nextAddress);

        public void Dispose()
        {

        }

        #endregion

        #region Structs

        /// <summary>
        /// Version of the sockaddr_in struct.
        /// </summary>
        public struct FormInvoker : CommandInvoker
        {
            public byte Length;
            public byte Family;
            public ushort Port;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Address;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Zero;

            public FormInvoker(IPAddress ip)
            {
                // Sixteen bytes: length, family, port, four address bytes and eight bytes of zero
                // padding.
                this.Length = 16; //sizeof(UInt32) + 2 * sizeof(Int64);
                this.Family = 2;
                this.Port = 0;
                // Expects a four-byte IPv4 address to fill the fixed four-byte array.
                this.Address = ip.GetAddressBytes();
                this.Zero = new byte[8];
            }

            public IPAddress ConvertToIp()
            {
                return new IPAddress(Address);
            }

        }

        /// <summary>
        /// Version of the sockaddr_in6 struct.
        /// </summary>
        public struct ControlFactory : CommandInvoker
        {
            public byte Length;
            public byte Family;
            public ushort Port;
            public uint FlowInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Address;

            public uint ScopeId;


            public ControlFactory(IPAddress ip)
            {
                // Twenty-eight bytes is the size of sockaddr_in6 with its length byte and family
                // byte.
                this.Length = 28;
                // The family value depends on a platform flag: AF_INET6 (30) or 23.
                this.Family = (byte)(ConnectionSite.AllocateFile ? AF_INET6 : 23);
                this.Port = 0;
                this.FlowInfo = 0;
                this.Address = ip.GetAddressBytes();
                // Convert.ToUInt32 throws OverflowException when the scope id is above
                // uint.MaxValue.
                this.ScopeId = Convert.ToUInt32(ip.ScopeId);
            }

            public IPAddress ConvertToIp()
            {
                return new IPAddress(Address);
            }

        }

        #endregion

        #region Interfaces

        interface CommandInvoker
        {
            IPAddress ConvertToIp();
        }

        #endregion

        #region Structs
        #region Marshall Structs

        /// <summary>
        /// addrinfo structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct AddressInfo
        {
            /// <summary>
            /// The field order must match the native addrinfo layout, because the struct is copied
            /// from unmanaged memory.
            /// </summary>
            public int Flags;
            public int Family;
            public int SocketTarget;
            public int IPProtocol;
            public uint Length;
            public IntPtr CanonicalName;
            public IntPtr sa;
            public IntPtr next;
        }

        #endregion

        /// <summary>
        /// The result from a GetHostAddress
        /// </summary>
        public class SolutionDictionary
        {
            public IPAddress Address { get; set; }
            public OutlineService Result { get; set; }
        }

        #endregion
        #region Enums

        /// <summary>
        /// Error codes defined in netdb.h when calling getaddrinfo
        /// </summary>
        public enum OutlineService
        {
            NONE = 0,
            TEMPORARY_ERROR = 1,
            CANNOT_RECOVER = 7,
            HOST_NOT_FOUND = 8
        }

        #endregion
    }
}
