using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of a
    /// MagHub-connected Sentinel's updated status of device presence (i.e. connections) to the MagHub API server.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="ISentinelClientConnectionChangedArgs"/>.</param>
    public delegate void DirectoryProvider(ISentinelClientConnectionChangedArgs args);
}
