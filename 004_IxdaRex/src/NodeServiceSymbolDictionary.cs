/*
 * Clears the caller's nullable CancellationToken, so its HasValue becomes false.
 */
using System.Threading;


namespace IxdaRex;

internal sealed class NodeServiceSymbolDictionary
{
	internal static void PublishGroup(ref CancellationToken? colorInstance)
	{
		colorInstance = default;
	}
}
