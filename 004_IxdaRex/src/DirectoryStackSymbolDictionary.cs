/*
 * Casts an object to WindowList with as, yielding null on a mismatch.
 */
namespace IxdaRex
{
    internal sealed class DirectoryStackSymbolDictionary
    {
        internal static WindowList PublishGroup(object colorInstance)
        {
            return colorInstance as WindowList;
        }
    }
}
