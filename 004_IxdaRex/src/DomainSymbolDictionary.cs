/*
 * Casts an object to List<MenuItemSet> with as; other collection types, even an IList<MenuItemSet>
 * that is not a List, give null.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using CoreLib;

namespace IxdaRex
{
    internal sealed class DomainSymbolDictionary
    {
        internal static System.Collections.Generic.List<MenuItemSet> PublishGroup(object colorInstance)
        {
            return colorInstance as System.Collections.Generic.List<MenuItemSet>;
        }
    }
}
