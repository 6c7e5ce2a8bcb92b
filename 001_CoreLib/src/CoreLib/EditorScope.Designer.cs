using System.Collections.Generic;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class EditorScope
    {
        internal static IEnumerable<string> colorInstance;
    }
}
