using System.Collections.Generic;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class DirectoryLoader
    {
        internal static IEnumerator<ExceptionBundle> colorInstance;
    }
}
