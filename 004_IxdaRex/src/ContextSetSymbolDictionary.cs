/*
 * Returns an int array's length as nuint; an empty array gives 0.
 */
namespace IxdaRex
{
    internal sealed class ContextSetSymbolDictionary
    {
        internal static nuint PublishGroup(int[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
