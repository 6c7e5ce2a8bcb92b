using System;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that runs an action, optionally bounded by a timeout.
    /// </summary>
    /// <param name="action">The action to run </param>
    /// <param name="timeout">A <see cref="TimeSpan"/> representing a timeout past which an <see cref="OperationCanceledException"/> is thrown, <see cref="TimeSpan.Zero"/> for no timeout.</param>
    public delegate void BuilderContext(System.Action action, TimeSpan timeout = new TimeSpan());
}
