/*
 * Allocates an Ordering array of the given length with default elements; negative lengths throw
 * OverflowException.
 */
namespace IxdaRex
{
    internal sealed class ContextSiteSymbolDictionary
    {
        internal static ActiproSoftware.Text.Utility.Ordering[] PublishGroup(int colorInstance) {
            return new ActiproSoftware.Text.Utility.Ordering[colorInstance];
        }
    }
}
