/*
 * Allocates an array of expression trees over ClrThread predicates with the given length; each
 * slot is null until an Expression<Func<ClrThread, bool>> is stored, and a negative length throws
 * OverflowException.
 */
using System.Linq.Expressions;
using Microsoft.Diagnostics.Runtime;

namespace IxdaRex
{
    internal sealed class IconContextSymbolDictionary
    {
        internal static System.Linq.Expressions.Expression<System.Func<Microsoft.Diagnostics.Runtime.ClrThread, bool>>[] PublishGroup(int colorInstance) {
            return new System.Linq.Expressions.Expression<System.Func<Microsoft.Diagnostics.Runtime.ClrThread, bool>>[colorInstance];
        }
    }
}
