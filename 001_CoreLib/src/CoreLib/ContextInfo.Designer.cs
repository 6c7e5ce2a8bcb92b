using System.Net.Http;

namespace CoreLib
{
    internal sealed class ContextInfo
    {
        internal static HttpContent colorInstance;
    }
}
