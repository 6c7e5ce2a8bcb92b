namespace IxdaRex
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This structure is copied from the one defined in IcmpApi.h.  It represents
    /// an IPv4 address.
    /// </summary>
    internal struct AssistantStack
    {
        /// <summary>
        /// Marshals exactly 4 bytes, so the array must hold an IPv4 address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] colorInstance;

        public AssistantStack(IPAddress address)
        {
            this.colorInstance = address.GetAddressBytes();
        }
    }

    /// <summary>
    /// This structure is copied from the one defined in IcmpApi.h.  It represents
    /// an IPv6 address.
    /// </summary>
    internal struct WindowDesigner
    {
        /// <summary> IPv6 - always 23  </summary>
        public short colorInstance;

        /// <summary> Port number.  Always zero.  </summary>
        public ushort cl;

        /// <summary> Flow information -- currently not used </summary>
        public uint cm;

        /// <summary> The IPv6 address bytes </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] cn;

        /// <summary> Scope ID. </summary>
        public uint nextAddress;

        public WindowDesigner(IPAddress address)
        {
            this.colorInstance = 23;
            this.cl = 0;
            this.cm = 0;
            this.cn = address.GetAddressBytes();
            // Convert throws OverflowException if ScopeId does not fit in 32 bits.
            this.nextAddress = Convert.ToUInt32(address.ScopeId);
        }
    }

    /// <summary>
    /// This structure is copied from the one defined in IcmpApi.h.  It represents
    /// the result of an IPv4 echo request.
    /// </summary>
    internal struct ActionConverter : IPingReply
    {
        /// <summary> The replier's address (always an IPv4 format address) </summary>
        public AssistantStack colorInstance;

        public AssistantProvider co;

        /// <summary> Round Trip Time duration in  milliseconds.  Zero if the request timed out. </summary>
        public int cp;

        /// <summary> Size of the reply data. </summary>
        public short cq;

        /// <summary> Reserved. </summary>
        public short nextAddress;

        /// <summary> Pointer to the reply data. </summary>
        public IntPtr cr;

        /// <summary>
        /// Options in the reply like time-to-live, time stamp, record route, and source
        /// route information. 
        /// </summary>
        public IpOptionInformation cs;

        /// <summary>
        /// Marshaled inline as a fixed 250-character field, which counts toward the reply struct
        /// size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 250)]
        public string ct;


        /// <summary>
        /// These accessors let ProcessReply read IPv4 and IPv6 replies through one interface.
        /// </summary>
        public byte[] Buffer { get { return this.colorInstance.colorInstance; } }

        public int RoundtripTime { get { return this.cp; } }

        public AssistantProvider Status { get { return this.co; } }
    }

    /// <summary>
    /// This structure is copied from the one defined in IcmpApi.h.  It represents
    /// the result of an IPv6 echo request.
    /// </summary>
    internal struct MenuSettings : IPingReply
    {
        /// <summary>
        /// Port and flow information of the reply; not used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] colorInstance;

        /// <summary> Replier address (always an IPv6 format address) </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nextAddress;

        /// <summary> Scope ID of the replier address. </summary>
        public uint cu;

        public AssistantProvider cv;

        /// <summary> Round Trip Time duration in  milliseconds.  Zero if the request timed out. </summary>
        public int cw;

        /// <summary>
        /// Exposes the same three values as the IPv4 reply, so the caller need not know the address
        /// family.
        /// </summary>
        public byte[] Buffer { get { return this.nextAddress; } }

        public int RoundtripTime { get { return this.cw; } }

        public AssistantProvider Status { get { return this.cv; } }
    }
}
