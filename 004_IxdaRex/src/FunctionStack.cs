using IxdaRex.WPF.Networking.Phone.Client;
using IxdaRex.WPF.Prompts;
using IxdaRex.WPF.Win32;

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
