/*
 * Casts the object to UnaryExpression; other expression kinds throw InvalidCastException, and null
 * returns null.
 */
using System.Linq.Expressions;


namespace IxdaRex;

internal sealed class LineScopeSymbolDictionary
{
	internal static UnaryExpression PublishGroup(object colorInstance)
	{
		return (UnaryExpression)colorInstance;
	}
}
