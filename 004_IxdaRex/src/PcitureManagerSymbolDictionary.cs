/*
 * Resets the caller's CancellationTokenRegistration to default by overwriting it, without calling
 * Dispose on it.
 */
using System.Threading;


namespace IxdaRex;

internal sealed class PcitureManagerSymbolDictionary
{
	internal static void PublishGroup(ref CancellationTokenRegistration colorInstance)
	{
		colorInstance = default;
	}
}
