using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// A method delegate that can be used to notify subscribers of a comment being persisted after a trace completes. Comments about
    /// a trace can be persisted, for example, by the emulator or the path visualizer.
    /// </summary>
    /// <param name="args">A concrete implementation of the <see cref="ICommentChangeArgs"/> interface.</param>
    public delegate void ConditionService(ICommentChangeArgs args);
}
