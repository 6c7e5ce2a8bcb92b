using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ConditionScope
    {
        internal static IHostStatDef colorInstance;
    }
}
