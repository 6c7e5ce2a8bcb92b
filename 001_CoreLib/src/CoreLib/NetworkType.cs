using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A method delegate that's invoked on the UI thread when a transient database error occurs, to ask the user to
    /// retry or abandon the operation.
    /// </summary>
    public delegate void NetworkType(Action action);
}
