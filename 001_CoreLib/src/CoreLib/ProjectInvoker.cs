using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers that the target host IP of
    /// the current trace has changed and includes what the new IP is.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="ITargetHostChangedArgs"/>.</param>
    public delegate void ProjectInvoker(ITargetHostChangedArgs args);
}
