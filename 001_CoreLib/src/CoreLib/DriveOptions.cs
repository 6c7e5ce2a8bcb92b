using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of a status change in an existing
    /// connection to MagHub API server (MagHub).
    /// </summary>
    public delegate void DriveOptions(ISentinelConnectionChangedArgs args);
}
