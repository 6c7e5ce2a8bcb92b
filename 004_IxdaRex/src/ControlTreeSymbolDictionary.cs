/*
 * Casts an object to TraceWindow with as, giving null when it is null or not a TraceWindow.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ControlTreeSymbolDictionary
    {
        internal static IxdaRex.WPF.TraceWindow PublishGroup(object colorInstance)
        {
            return colorInstance as IxdaRex.WPF.TraceWindow;
        }
    }
}
