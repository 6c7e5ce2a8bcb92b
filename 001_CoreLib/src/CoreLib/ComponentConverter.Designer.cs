using Seldevel.Licensing;
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class ComponentConverter
    {
        internal static Task<ILicense> colorInstance;
    }
}
