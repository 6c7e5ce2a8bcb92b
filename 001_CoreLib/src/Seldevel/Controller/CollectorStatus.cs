/*
 * Status codes 0 to 5; Uninitialized is 0, so it is the default value.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public enum CollectorStatus
{
    Uninitialized = 0,
    Closed = 1,
    Running = 2,
    Paused = 3,
    AdminPaused = 4,
    Closing = 5
}
