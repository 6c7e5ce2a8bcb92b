/*
 * Resets a caller's DateTime in place to default, which equals DateTime.MinValue.
 */
namespace WebInterface
{
    internal sealed class DiskDictionarySymbolDictionary
    {
        internal static void PublishGroup(ref System.DateTime value)
        {
            value = default(System.DateTime);
        }
    }
}
