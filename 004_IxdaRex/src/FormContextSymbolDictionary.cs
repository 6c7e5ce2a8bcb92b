/*
 * Casts an object directly to a RadioButton; unlike an as cast, a mismatched type throws
 * InvalidCastException, while null stays null.
 */
using IxdaRex.WPF;
using CoreLib;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class FormContextSymbolDictionary
    {
        internal static System.Windows.Controls.RadioButton PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.RadioButton)colorInstance;
        }
    }
}
