/*
 * Returns a byte array's length as a native unsigned integer; a null array throws.
 */
using Newtonsoft.Json;

namespace WebInterface
{
    internal sealed class AddinOptionsSymbolDictionary
    {
        internal static nuint PublishGroup(byte[] value)
        {
            return (nuint)value.Length;
        }
    }
}
