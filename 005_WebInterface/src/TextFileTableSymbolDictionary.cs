/*
 * Wraps a float in a Json.NET JToken through the library's conversion operator, yielding a float
 * JValue.
 */
namespace WebInterface
{
    internal sealed class TextFileTableSymbolDictionary
    {
        internal static Newtonsoft.Json.Linq.JToken PublishGroup(float value)
        {
            return (Newtonsoft.Json.Linq.JToken)value;
        }
    }
}
