using System.Reflection;

namespace CoreLib
{
    internal sealed class ImageDictionary
    {
        internal static MethodBase colorInstance;
    }
}
