/*
 * Divides one decimal by another, for example 10 / 4 gives 2.5; a zero divisor throws
 * DivideByZeroException.
 */
using Seldevel.PacketGenerator;
using Seldevel.ScriptedDOMPage;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class QueueContext
    {
        internal static decimal PublishGroup(decimal colorInstance, decimal nextAddress)
        {
            return colorInstance / nextAddress;
        }
    }
}
