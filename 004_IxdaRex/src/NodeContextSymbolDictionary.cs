/*
 * Clears the caller's nullable ListSortDirection, so it holds no direction at all.
 */
using System.ComponentModel;


namespace IxdaRex;

internal sealed class NodeContextSymbolDictionary
{
	internal static void PublishGroup(ref ListSortDirection? colorInstance)
	{
		colorInstance = default;
	}
}
