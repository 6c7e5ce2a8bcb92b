using System.Collections.Generic;
using static CoreLib.BuilderToken;

namespace CoreLib
{
    internal sealed class DirectorySet
    {
        internal static IEnumerator<AssemblySet> colorInstance;
    }
}
