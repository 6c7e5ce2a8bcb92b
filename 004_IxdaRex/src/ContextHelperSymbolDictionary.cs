using IxdaRex.LayoutModels;
using IxdaRex.WPF;
using IxdaRex.WPF.Networking;
using IxdaRex.WPF.Win32;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace IxdaRex
{
    internal sealed class ContextHelperSymbolDictionary
    {
        /// <summary>
        /// Creates colorInstance task slots, all null; each must be filled before awaiting or
        /// Task.WhenAll.
        /// </summary>
        internal static System.Threading.Tasks.Task<string>[] PublishGroup(int colorInstance) {
            return new System.Threading.Tasks.Task<string>[colorInstance];
        }
    }
}
