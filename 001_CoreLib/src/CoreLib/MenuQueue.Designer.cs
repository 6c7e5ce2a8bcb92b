using MetaUI;
using System.Collections.Generic;


namespace CoreLib
{
    internal sealed class MenuQueue
    {
        internal static List<MetaSetting> colorInstance;
    }
}
