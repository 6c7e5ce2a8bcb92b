/*
 * Creates an array of Task<string> with the given length; every slot starts null, and a negative
 * length throws OverflowException.
 */
using IxdaRex.WPF;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace IxdaRex
{
    internal sealed class ContextHelperSymbolDictionary
    {
        internal static System.Threading.Tasks.Task<string>[] PublishGroup(int colorInstance) {
            return new System.Threading.Tasks.Task<string>[colorInstance];
        }
    }
}
