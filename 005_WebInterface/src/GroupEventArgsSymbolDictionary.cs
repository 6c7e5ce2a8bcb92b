/*
 * Holds one shared static byte array reference, null until code assigns it.
 */
using Utils;

namespace WebInterface
{
    internal sealed class GroupEventArgsSymbolDictionary
    {
        internal static byte[] colorInstance;
    }
}
