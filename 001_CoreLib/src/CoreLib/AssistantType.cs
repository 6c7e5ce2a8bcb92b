using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers (representing different "presenters) that the route of the
    /// current trace has been updated.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="IRouteChangeEventArgs"/>.</param>
    public delegate void AssistantType(IRouteChangeEventArgs args);
}
