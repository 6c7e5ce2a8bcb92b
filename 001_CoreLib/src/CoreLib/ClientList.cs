using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of input data received from a MagHub-connected Sentinel.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="ITraceEventArgs"/>.</param>
    public delegate void ClientList(ITraceEventArgs args);
}
