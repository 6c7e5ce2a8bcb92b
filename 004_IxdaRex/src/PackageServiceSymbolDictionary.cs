/*
 * Casts the object to non-generic IList; a non-implementing object throws InvalidCastException,
 * and null returns null.
 */
using System.Collections;


namespace IxdaRex;

internal sealed class PackageServiceSymbolDictionary
{
	internal static IList PublishGroup(object colorInstance)
	{
		return (IList)colorInstance;
	}
}
