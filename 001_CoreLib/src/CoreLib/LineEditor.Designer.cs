using System.Collections.Generic;

using Seldevel.Model;

namespace CoreLib
{
    internal sealed class LineEditor
    {
        internal static List<IComment> colorInstance;
    }
}
