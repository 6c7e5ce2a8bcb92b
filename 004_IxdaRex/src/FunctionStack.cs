
namespace IxdaRex
{
    internal sealed class FunctionStack
    {
        internal static void PublishGroup(ref PageScope colorInstance) {
            // Overwrites the caller's PageScope with its default value.
            colorInstance = default(PageScope);
        }
    }
}
