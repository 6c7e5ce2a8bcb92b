
namespace IxdaRex
{
    internal sealed class FunctionStack
    {
        internal static void PublishGroup(ref IpOptionInformation colorInstance) {
            // Overwrites the caller's IpOptionInformation with its default value.
            colorInstance = default(IpOptionInformation);
        }
    }
}
