using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers if the corresponding dynamic DNS mode has changed, e.g.
    /// from passive to active.
    /// </summary>
    /// <param name="args">An implementation of the <see cref="ISessionDynamicDnsModeChangedEventArgs"/>.</param>
    public delegate void MemorySite(ISessionDynamicDnsModeChangedEventArgs args);
}
