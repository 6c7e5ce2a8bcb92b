/*
 * Returns the object as a string, or null if it is not one.
 */
namespace Utils
{
    internal sealed class OutlineStreamSymbolDictionary
    {
        internal static string PublishGroup(object value)
        {
            return value as string;
        }
    }
}
