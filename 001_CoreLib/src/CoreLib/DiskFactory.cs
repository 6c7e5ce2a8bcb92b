using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers (representing different "presenters) of the results
    /// of a reverse DNS lookup (<see cref="Seldevel.PacketGenerator.PacketGenInfo.DnsLookup"/>) call.
    /// </summary>
    /// <param name="args">A concrete implementation of the <see cref="IHostNameResolutionArgs"/> interface.</param>
    public delegate void DiskFactory(IHostNameResolutionArgs args);
}
