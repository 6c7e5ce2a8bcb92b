/*
 * Allocates a ParameterExpression array of the given length; all slots start null until
 * expressions are stored, and negative lengths throw OverflowException.
 */
using IxdaRex.WPF;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace IxdaRex
{
    internal sealed class FormSettings
    {
        internal static System.Linq.Expressions.ParameterExpression[] PublishGroup(int colorInstance) {
            return new System.Linq.Expressions.ParameterExpression[colorInstance];
        }
    }
}
