using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class AssemblyTree
    {
        internal static Task<string> colorInstance;
    }
}
