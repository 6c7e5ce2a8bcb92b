/*
 * Lifecycle actions numbered 0 to 3, carried in ICollectorStatusEventArgs.Action.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public enum CollectorAction
{
    Initialized = 0,
    Started = 1,
    Paused = 2,
    Closed = 3
}
