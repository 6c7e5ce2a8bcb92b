using System.Collections.Generic;
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class ConditionInfo
    {
        internal static List<Task<PageProvider>> colorInstance;
    }
}
