/*
 * Casts the object to Action<string, int>; an incompatible object throws InvalidCastException, and
 * null returns null.
 */
using System;


namespace IxdaRex;

internal sealed class LineLoaderSymbolDictionary
{
	internal static Action<string, int> PublishGroup(object colorInstance)
	{
		return (Action<string, int>)colorInstance;
	}
}
