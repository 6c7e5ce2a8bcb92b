using Seldevel.Controller;

namespace CoreLib 
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of a change in the <see cref="CollectorState"/>.
    /// </summary>
    /// <param name="status">A concrete implementation of <see cref="ICollectorStatusEventArgs"/>.</param>
    public delegate void CommandHelper(ICollectorStatusEventArgs status);
}
