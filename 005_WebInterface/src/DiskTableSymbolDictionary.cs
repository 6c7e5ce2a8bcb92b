/*
 * Tests two TimeSpan values for equality by comparing their tick counts.
 */
namespace WebInterface
{
    internal sealed class DiskTableSymbolDictionary
    {
        internal static bool PublishGroup(System.TimeSpan left, System.TimeSpan right)
        {
            return left == right;
        }
    }
}
