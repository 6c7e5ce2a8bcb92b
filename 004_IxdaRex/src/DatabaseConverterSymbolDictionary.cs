/*
 * Casts an object directly to IList<ProcessConnectionModel>; any collection implementing that
 * interface, such as a List<ProcessConnectionModel>, passes, other objects throw
 * InvalidCastException, and null stays null.
 */
using IxdaRex.WPF.ProcessWindow;
using System.Collections.Generic;

namespace IxdaRex
{
    internal sealed class DatabaseConverterSymbolDictionary
    {
        internal static System.Collections.Generic.IList<IxdaRex.WPF.ProcessWindow.ProcessConnectionModel> PublishGroup(object colorInstance)
        {
            return (System.Collections.Generic.IList<IxdaRex.WPF.ProcessWindow.ProcessConnectionModel>)colorInstance;
        }
    }
}
