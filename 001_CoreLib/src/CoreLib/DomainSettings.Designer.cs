using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class DomainSettings
    {
        internal static JToken colorInstance;
    }
}
