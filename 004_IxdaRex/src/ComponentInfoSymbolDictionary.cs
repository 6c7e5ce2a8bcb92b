/*
 * Casts an object directly to a WPF Separator; null gives null, and a wrong type throws
 * InvalidCastException.
 */
using System.Windows;

namespace IxdaRex
{
    internal sealed class ComponentInfoSymbolDictionary
    {
        internal static System.Windows.Controls.Separator PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.Separator)colorInstance;
        }
    }
}
