/*
 * Concatenates three strings in order, for example "a", "b", "c" gives "abc"; a null argument
 * counts as empty.
 */
namespace CoreLib
{
    internal sealed class ProcessInfo
    {
        internal static string PublishGroup(string colorInstance, string nextAddress, string rootNode)
        {
            return colorInstance + (nextAddress + rootNode);
        }
    }
}
