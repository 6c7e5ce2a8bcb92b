/*
 * Casts an object to RequiresImportToStartException with as, so callers can test a caught
 * exception's type and get null otherwise.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ContextScopeSymbolDictionary
    {
        internal static Seldevel.Controller.RequiresImportToStartException PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.Controller.RequiresImportToStartException;
        }
    }
}
