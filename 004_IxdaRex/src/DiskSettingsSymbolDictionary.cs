/*
 * Resets a caller's nullable int to null through the ref parameter.
 */
namespace IxdaRex
{
    internal sealed class DiskSettingsSymbolDictionary
    {
        internal static void PublishGroup(ref int? colorInstance) {
            colorInstance = default(int?);
        }
    }
}
