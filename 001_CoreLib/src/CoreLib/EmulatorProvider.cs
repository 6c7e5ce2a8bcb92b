/*
 * Delegate receiving ICollectorStatusEventArgs, the same signature as the CommandHelper delegate.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void EmulatorProvider(ICollectorStatusEventArgs args);
}
