/*
 * Wraps a double in a Json.NET JToken through the library's conversion operator, producing a float
 * JValue.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebInterface
{
    internal sealed class ClientLoaderSymbolDictionary
    {
        internal static JToken PublishGroup(double value)
        {
            return (JToken)value;
        }
    }
}
