using System.Collections.Concurrent;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of reverse DNS lookup results (<see cref="Seldevel.PacketGenerator.PacketGenInfo.DnsLookup"/>).
    /// </summary>
    /// <param name="host">The <see cref="ViewScope"/>, per the match made for the target IP address.</param>
    /// <param name="latency">A value indicating the smallest time in milliseconds measured across the trace (ping collection interval).</param>
    public delegate void PageFactory(ViewScope host, float latency);
}
