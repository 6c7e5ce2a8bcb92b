/*
 * Casts the object to FormDictionary; an object of any other type throws InvalidCastException.
 */
using Seldevel.Persistence;


namespace IxdaRex;

internal sealed class PaneCollectionSymbolDictionary
{
	internal static FormDictionary PublishGroup(object colorInstance)
	{
		return (FormDictionary)colorInstance;
	}
}
