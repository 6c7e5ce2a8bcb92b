/*
 * Casts an object to ImageEventArgs with as, returning null when it is null or another type.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    internal sealed class DomainTreeSymbolDictionary
    {
        internal static ImageEventArgs PublishGroup(object colorInstance)
        {
            return colorInstance as ImageEventArgs;
        }
    }
}
