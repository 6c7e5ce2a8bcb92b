using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    internal sealed class EmulatorEditor
    {
        internal static IEnumerator<IGrouping<string, string>> colorInstance;
    }
}
