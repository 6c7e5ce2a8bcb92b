using System.Net;

namespace CoreLib
{
    internal sealed class GroupFactory
    {
        internal static IPAddress colorInstance;
    }
}
