/*
 * Declares the Windows entry points the pinger uses: it opens and closes IPv4 and IPv6 ICMP
 * handles, sends echo requests whose replies arrive as callbacks, and waits alertably on an event
 * so those callbacks can run. Two constants and two struct sizes are used to size each native
 * reply buffer.
 */
namespace IxdaRex
{
    using System;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// A wrapper around the Win32 ICMP API
    /// </summary>
    internal static class DomainTable
    {
        /// <summary>
        /// Both constants are added to the reply struct size and the request data length when the
        /// reply buffer is sized. For example, a 32-byte payload to an IPv4 host needs the IPv4
        /// reply size plus 32 + 8 + 12 bytes.
        /// </summary>
        public const int colorInstance = 8;
        public const int nextAddress = 12;

        /// <summary>
        /// These are the marshaled sizes of the IPv6 reply struct and the IPv4 reply struct,
        /// computed once. The reply buffer is sized from whichever one matches the destination's
        /// address family.
        /// </summary>
        public static readonly int rootNode = Marshal.SizeOf(typeof(MenuSettings));
        public static readonly int nameAvailable = Marshal.SizeOf(typeof(ActionConverter));

        /// <summary>
        /// With alertable set to true, queued asynchronous procedure calls, including echo reply
        /// callbacks, can run on the waiting thread during the wait. The send loop treats a result
        /// of zero as the event being signaled; any other result just rechecks for cancellation.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObjectEx")]
        public static extern WaitResult PublishGroup(
            Microsoft.Win32.SafeHandles.SafeWaitHandle handle,
            uint milliseconds, bool alertable);

        /*
            Creates and returns an ICMP handle with which ICMP Echo requests may be opened.

            http://msdn.microsoft.com/en-us/library/aa366045%28v=VS.85%29.aspx
        */
        [DllImport("iphlpapi", EntryPoint = "IcmpCreateFile", SetLastError = true)]
        public static extern IntPtr QuoteDrive();

        /*
            Creates and returns an ICMPv6 handle with which ICMPv6 Echo requests may be opened.
        */
        [DllImport("iphlpapi", EntryPoint = "Icmp6CreateFile", SetLastError = true)]
        public static extern IntPtr NavigateControl();

        /*
          Closes a handle that was opened by IcmpCreateFile

          http://msdn.microsoft.com/en-us/library/aa366043%28VS.85%29.aspx
        */
        [DllImport("iphlpapi", EntryPoint = "IcmpCloseHandle", SetLastError = true)]
        public static extern Boolean AllocateFile(IntPtr handle);

        /*
            Sends an ICMP Echo request and returns any replies

            http://msdn.microsoft.com/en-us/library/aa366046%28VS.85%29.aspx
        */
        [DllImport("iphlpapi", EntryPoint = "IcmpSendEcho2Ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int FindXmlFile(
             IntPtr icmpHandle,
             IntPtr eventHandle,
             ApcRoutine apcRoutine,
             uint apcContext,
             AssistantStack sourceAddress,
             AssistantStack destinationAddress,
             IntPtr requestData,
             short requestSize,
             ref IpOptionInformation requestOptions,
             IntPtr replyBuffer,
             int replySize,
             int timeout
        );

        /// <summary>
        /// This overload takes the request options as a raw pointer, which is how IPv4 sends pass
        /// the address of the pinned options copy.
        /// </summary>
        [DllImport("iphlpapi", EntryPoint = "IcmpSendEcho2Ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int FindXmlFile(
             IntPtr icmpHandle,
             IntPtr eventHandle,
             ApcRoutine apcRoutine,
             uint apcContext,
             AssistantStack sourceAddress,
             AssistantStack destinationAddress,
             IntPtr requestData,
             short requestSize,
             IntPtr requestOptions,
             IntPtr replyBuffer,
             int replySize,
             int timeout
        );

        /// <summary>
        /// This overload takes the reply routine as a raw pointer instead of a delegate, and is
        /// otherwise the same as the first overload.
        /// </summary>
        [DllImport("iphlpapi", EntryPoint = "IcmpSendEcho2Ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int FindXmlFile(
             IntPtr icmpHandle,
             IntPtr eventHandle,
             IntPtr apcRoutine,
             uint apcContext,
             AssistantStack sourceAddress,
             AssistantStack destinationAddress,
             IntPtr requestData,
             short requestSize,
             ref IpOptionInformation requestOptions,
             IntPtr replyBuffer,
             int replySize,
             int timeout
        );

        /*
            Sends an ICMPV6 Echo request (or ICMPV6 anycast/multicast Echo request) and returns any replies
            http://msdn.microsoft.com/en-us/library/aa811516(v=VS.85).aspx
        */
        [DllImport("iphlpapi", EntryPoint = "Icmp6SendEcho2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int DisableDatabase(
             IntPtr icmpHandle,
             IntPtr eventHandle,
             ApcRoutine apcRoutine,
             uint apcContext,
             ref WindowDesigner sourceAddress,
             ref WindowDesigner destinationAddress,
             IntPtr requestData,
             short requestSize,
             ref IpOptionInformation requestOptions,
             IntPtr replyBuffer,
             int replySize,
             int timeout
        );
    }
}
