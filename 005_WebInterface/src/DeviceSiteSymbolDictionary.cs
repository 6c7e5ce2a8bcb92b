/*
 * Returns a string array's length as nuint; a null array throws.
 */
namespace WebInterface
{
    internal sealed class DeviceSiteSymbolDictionary
    {
        internal static nuint PublishGroup(string[] value)
        {
            return (nuint)value.Length;
        }
    }
}
