using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Provides a way for the emulator interface user controls to notify that the contents of the trace data grid have changed about which
    /// subscribers to the related events may care (e.g. trace data can be exported if the contents have changed).
    /// </summary>
    /// <param name="args">An implementation of the <see cref="IProgressChangedEventArgs"/>
    /// that lists the hops as currently displayed in the emulator interface user controls.</param>
    public delegate void CommandSettings(IProgressChangedEventArgs args);
}
