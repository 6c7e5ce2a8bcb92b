/*
 * Resets a caller's nullable bool to null through the ref parameter.
 */
using System.Net.Sockets;

namespace IxdaRex
{
    internal sealed class ControlLayoutSymbolDictionary
    {
        internal static void PublishGroup(ref bool? colorInstance) {
            colorInstance = default(bool?);
        }
    }
}
