/*
 * Tells whether two strings differ by ordinal value; two nulls count as equal.
 */
namespace CoreLib
{
    internal sealed class EditorStack
    {
        internal static bool PublishGroup(string colorInstance, string nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }
}
