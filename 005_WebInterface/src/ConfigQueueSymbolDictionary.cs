/*
 * Wraps a DateTime in a Json.NET JToken through the library's conversion operator, yielding a date
 * JValue.
 */
using CoreLib;
using Newtonsoft.Json.Linq;

namespace WebInterface
{
    internal sealed class ConfigQueueSymbolDictionary
    {
        internal static JToken PublishGroup(System.DateTime value)
        {
            return (JToken)value;
        }
    }
}
