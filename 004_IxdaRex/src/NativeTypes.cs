/*
 * Managed mirrors of native Windows types: wait return codes, a stdcall APC callback, IP option
 * data and a ping reply contract.
 */
using System;
using System.Runtime.InteropServices;

namespace IxdaRex
{
    internal enum WaitResult : uint
    {
        /// <summary>
        /// Values follow the Win32 wait codes; Failed is uint.MaxValue, which reads as -1 when
        /// treated as an int.
        /// </summary>
        Abandoned = 128u,
        IoCompletion = 192u,
        Object0 = 0u,
        Timeout = 258u,
        Failed = 4294967295u,
    }

    /// <summary>
    /// A delegate handed to native code must stay referenced while it can be called, or the garbage
    /// collector may collect it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void ApcRoutine(uint apcContext, IntPtr ioStatusBlock, uint reserved);

    /// <summary>
    /// Sequential layout means the field order must not change.
    /// </summary>
    internal struct IpOptionInformation
    {
        public byte Ttl;
        public byte Tos;
        public byte Flags;
        public byte OptionsSize;
        public IntPtr OptionsData;
    }

    internal interface IPingReply
    {
        byte[] Buffer { get; }

        int RoundtripTime { get; }

        AssistantProvider Status { get; }
    }
}
