/*
 * Resets a caller's TimeSpan variable in place to default, a zero duration.
 */
namespace WebInterface
{
    internal sealed class DiskSerializerSymbolDictionary
    {
        internal static void PublishGroup(ref System.TimeSpan value)
        {
            value = default(System.TimeSpan);
        }
    }
}
