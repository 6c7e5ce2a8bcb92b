/*
 * Casts an object to TraceWindowDetails with as, so a null or differently typed argument yields
 * null.
 */
using Seldevel.ViewModel;

namespace IxdaRex
{
    internal sealed class DeploymentServiceSymbolDictionary
    {
        internal static Seldevel.ViewModel.TraceWindowDetails PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.ViewModel.TraceWindowDetails;
        }
    }
}
