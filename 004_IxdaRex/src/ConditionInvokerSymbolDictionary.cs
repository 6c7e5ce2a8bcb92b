/*
 * Casts an object directly to a WPF Style; null passes through, and any other type throws
 * InvalidCastException.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ConditionInvokerSymbolDictionary
    {
        internal static Style PublishGroup(object colorInstance)
        {
            return (Style)colorInstance;
        }
    }
}
