using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class MemoryCollection
    {
        /// <summary>
        /// Direct cast to JArray; another token type throws InvalidCastException.
        /// </summary>
        internal static JArray PublishGroup(JToken colorInstance) => (JArray)colorInstance;
    }
}
