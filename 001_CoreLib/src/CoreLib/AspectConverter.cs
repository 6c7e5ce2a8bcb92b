using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify subscribers that a certain trace has just been cancelled.
    /// </summary>
    /// <param name="args">An implementation of the <see cref="ITraceEventArgs"/> interface.</param>
    public delegate void AspectConverter(ITraceEventArgs args);
}
