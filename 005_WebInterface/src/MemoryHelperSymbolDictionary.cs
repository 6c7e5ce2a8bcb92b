/*
 * Wraps a string in a Json.NET JToken through the library's conversion operator, producing a
 * string JValue.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class MemoryHelperSymbolDictionary
    {
        internal static Newtonsoft.Json.Linq.JToken PublishGroup(string value)
        {
            return (Newtonsoft.Json.Linq.JToken)value;
        }
    }
}
