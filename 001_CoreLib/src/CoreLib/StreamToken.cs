/*
 * Casts an object to string; non-string objects throw InvalidCastException, null stays null.
 */
namespace CoreLib
{
    internal sealed class StreamToken
    {
        internal static string PublishGroup(object colorInstance)
        {
            return (string)colorInstance;
        }
    }
}
