/*
 * Casts an object to MenuSite with as, yielding null when the argument is null or another type.
 */
using System.IO.Pipes;
using System.Net.Sockets;

namespace IxdaRex
{
    internal sealed class FileHelperSymbolDictionary
    {
        internal static CoreLib.MenuSite PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.MenuSite;
        }
    }
}
