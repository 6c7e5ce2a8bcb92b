using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class ActivatorInfo
    {
        internal static Task colorInstance;
    }
}
