/*
 * Converts an object to IOException with as, null on mismatch.
 */
namespace CoreLib
{
    internal sealed class ServerInfo
    {
        internal static System.IO.IOException PublishGroup(object colorInstance)
        {
            return colorInstance as System.IO.IOException;
        }
    }
}
