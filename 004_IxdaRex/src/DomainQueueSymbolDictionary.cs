/*
 * Casts an object directly to MemberExpression; null stays null, while any other expression node,
 * such as a UnaryExpression wrapping a member access, throws InvalidCastException.
 */
using IxdaRex.WPF;
using IxdaRex.WPF.Helpers;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;

namespace IxdaRex
{
    internal sealed class DomainQueueSymbolDictionary
    {
        internal static System.Linq.Expressions.MemberExpression PublishGroup(object colorInstance)
        {
            return (System.Linq.Expressions.MemberExpression)colorInstance;
        }
    }
}
