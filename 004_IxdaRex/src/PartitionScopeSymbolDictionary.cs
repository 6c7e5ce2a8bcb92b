/*
 * Allocates colorInstance default ConnectionLoader elements; a negative length throws
 * OverflowException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PartitionScopeSymbolDictionary
{
	internal static ConnectionLoader[] PublishGroup(int colorInstance)
	{
		return new ConnectionLoader[colorInstance];
	}
}
