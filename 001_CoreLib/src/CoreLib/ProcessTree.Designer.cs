using System.Linq;
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class ProcessTree
    {
        internal static Task<ILookup<string, string>> colorInstance;
    }
}
