/*
 * Casts an object directly to a MenuItem, throwing InvalidCastException when the object is another
 * type.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class FormScopeSymbolDictionary
    {
        internal static System.Windows.Controls.MenuItem PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.MenuItem)colorInstance;
        }
    }
}
