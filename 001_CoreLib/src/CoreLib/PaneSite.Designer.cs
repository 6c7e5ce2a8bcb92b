using System.Reflection;

namespace CoreLib
{
    internal sealed class PaneSite
    {
        internal static Assembly colorInstance;
    }
}
