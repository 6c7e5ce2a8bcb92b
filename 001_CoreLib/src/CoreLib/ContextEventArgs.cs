using System;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers an <see cref="System.Exception"></see>
    /// has been raised resulting in a message (log line) being generated.
    /// </summary>
    /// <param name="exception">The exception raised.</param>
    public delegate void ContextEventArgs(Exception exception, string collectorID);
}
