using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class OptionsAttribute
    {
        internal static Dictionary<string, string> colorInstance;
    }
}
