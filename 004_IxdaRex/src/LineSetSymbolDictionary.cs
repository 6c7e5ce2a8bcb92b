/*
 * Casts the object to Action<Exception>; an incompatible object throws InvalidCastException, and
 * null passes through.
 */
using System;


namespace IxdaRex;

internal sealed class LineSetSymbolDictionary
{
	internal static Action<Exception> PublishGroup(object colorInstance)
	{
		return (Action<Exception>)colorInstance;
	}
}
