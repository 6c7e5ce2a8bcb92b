/*
 * Allocates colorInstance expression-tree slots of type Expression<Func<ClrThread, object>>, all
 * null; a negative length throws OverflowException.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Diagnostics.Runtime;

namespace IxdaRex
{
    internal sealed class QueueDesignerSymbolDictionary
	{
        internal static Expression<Func<ClrThread, object>>[] PublishGroup(int colorInstance)
		{
			return new Expression<Func<ClrThread, object>>[colorInstance];
		}
	}
}
