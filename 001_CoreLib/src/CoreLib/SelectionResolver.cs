/*
 * Widens a short to decimal, which is exact for every short, for example -5 becomes -5m.
 */
using Seldevel.Controller;
using Seldevel.PacketGenerator;
using Seldevel.ScriptedDOMPage;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SelectionResolver
    {
        internal static decimal PublishGroup(short colorInstance)
        {
            return (decimal)colorInstance;
        }
    }
}
