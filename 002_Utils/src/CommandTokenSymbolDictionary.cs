/*
 * Casts an object to string; null passes, and other types throw InvalidCastException.
 */
namespace Utils
{
    internal sealed class CommandTokenSymbolDictionary
    {
        internal static string PublishGroup(object value)
        {
            return (string) value;
        }
    }
}
