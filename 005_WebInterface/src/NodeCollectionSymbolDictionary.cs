/*
 * Wraps an int in a Json.NET JToken through the library's conversion operator, yielding an integer
 * JValue.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace WebInterface
{
    internal sealed class NodeCollectionSymbolDictionary
    {
        internal static JToken PublishGroup(int value)
        {
            return (JToken)value;
        }
    }
}
