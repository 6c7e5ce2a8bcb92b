/*
 * Wraps a bool in a Json.NET JToken through the library's conversion operator, producing a Boolean
 * JValue.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Seldevel.Settings;

namespace WebInterface
{
    internal sealed class TreeNodeManagerSymbolDictionary
    {
        internal static JToken PublishGroup(bool value)
        {
            return (JToken)value;
        }
    }
}
