/*
 * Casts the object to Network; an object of any other type throws InvalidCastException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PackageConverterSymbolDictionary
{
	internal static Network PublishGroup(object colorInstance)
	{
		return (Network)colorInstance;
	}
}
