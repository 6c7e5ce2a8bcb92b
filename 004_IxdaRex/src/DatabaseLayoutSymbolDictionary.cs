/*
 * Casts an object directly to Action<GridViewColumn>; because Action's parameter is contravariant,
 * an Action<object> also succeeds, while unrelated objects throw InvalidCastException.
 */
using System;
using System.Windows.Automation;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DatabaseLayoutSymbolDictionary
    {
        internal static System.Action<GridViewColumn> PublishGroup(object colorInstance)
        {
            return (System.Action<GridViewColumn>)colorInstance;
        }
    }
}
