/*
 * Allocates a string array of the given length, every element null.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class QueueTree
    {
        internal static string[] PublishGroup(int colorInstance)
        {
            return new string[colorInstance];
        }
    }
}
