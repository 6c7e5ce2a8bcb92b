/*
 * Returns the object as a NetworkTree, or null when it is any other type.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class ProcessLayoutSymbolDictionary
{
	internal static NetworkTree PublishGroup(object colorInstance)
	{
		return colorInstance as NetworkTree;
	}
}
