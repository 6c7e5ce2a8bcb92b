/*
 * Casts the object to Action<float>; an incompatible object throws InvalidCastException, and null
 * passes through.
 */
using System;


namespace IxdaRex;

internal sealed class MethodDictionarySymbolDictionary
{
	internal static Action<float> PublishGroup(object colorInstance)
	{
		return (Action<float>)colorInstance;
	}
}
