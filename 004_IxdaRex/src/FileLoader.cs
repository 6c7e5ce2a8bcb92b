/*
 * Converts a string to a JToken through Json.NET's conversion operator, producing a string-valued
 * token rather than parsing JSON, so "{}" stays a string.
 */
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
    internal sealed class FileLoader
    {
        internal static Newtonsoft.Json.Linq.JToken PublishGroup(string colorInstance)
        {
            return (Newtonsoft.Json.Linq.JToken)colorInstance;
        }
    }
}
