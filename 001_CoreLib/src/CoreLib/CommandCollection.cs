using System;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// Can be used to notify subscribers when a new trace is floated out of an initially suspended state (e.g. floated out via
    /// the Manual button when Auto Trace is selected in the Tools - Preferences - General page).
    /// </summary>
    /// <param name="persist">A function that can be called to persist the newly initialized trace, or <code>null</code> if the user instead
    /// just stops the trace and closes the panel representing this newly initialized trace.  The function
    /// takes as input a delegate that can be called to provide the newly persisted sample set the target
    /// subscriber needs to respond to its event (e.g. to load the newly initialized trace data grid with it).</param>
    /// <param name="session">The <see cref="Activator"/> of the newly initialized trace.</param>
    public delegate void CommandCollection(LineService persist, Activator session, bool newlyPersisted);
}
