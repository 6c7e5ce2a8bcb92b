using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class AspectHelper
    {
        internal static Dictionary<int, DirectoryStack> colorInstance;
    }
}
