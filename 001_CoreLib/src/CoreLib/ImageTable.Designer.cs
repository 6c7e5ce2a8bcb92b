using System.Reflection;

namespace CoreLib
{
    internal sealed class ImageTable
    {
        internal static MethodInfo colorInstance;
    }
}
