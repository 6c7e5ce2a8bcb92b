/*
 * Casts an object to MemberExpression with as, so other expression kinds, such as a
 * ConstantExpression, or null give null.
 */
using System.Linq.Expressions;
using CoreLib;

namespace IxdaRex
{
    internal sealed class DialogSymbolDictionary
    {
        internal static System.Linq.Expressions.MemberExpression PublishGroup(object colorInstance)
        {
            return colorInstance as System.Linq.Expressions.MemberExpression;
        }
    }
}
