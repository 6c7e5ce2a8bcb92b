using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of a MagHub-connected Sentinel reporting a LND result.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="ISentinelLndDeviceDataArgs"/>.</param>
    public delegate void AspectService(ISentinelLndDeviceDataArgs args);
}
