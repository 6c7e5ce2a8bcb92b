/*
 * Returns an ISquad array's length as nuint, e.g. four elements give 4; a null array throws.
 */
using System;
using System.Net.Sockets;

namespace IxdaRex
{
    internal sealed class EditorLayoutSymbolDictionary
    {
        internal static nuint PublishGroup(Seldevel.Persistence.ISquad[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
