/*
 * Wraps a long in a Json.NET JToken through the library's conversion operator, yielding an integer
 * JValue.
 */
using Newtonsoft.Json;

namespace WebInterface
{
    internal sealed class RegistryOptionsSymbolDictionary
    {
        internal static Newtonsoft.Json.Linq.JToken PublishGroup(long value)
        {
            return (Newtonsoft.Json.Linq.JToken)value;
        }
    }
}
