using System.Collections.Concurrent;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of a trace's failure result,
    /// e.g. when we detect that the trace has stopped calling back (no more responses are being received),
    /// but we haven't reached the last host yet.
    /// </summary>
    public delegate void DeploymentFactory(ExceptionBundle exBundle);
}
