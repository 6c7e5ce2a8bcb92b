/*
 * Resets the caller's TaskAwaiter<ISessionSnapshot[]> to default, so the variable no longer
 * references the awaited task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Persistence;


namespace IxdaRex;

internal sealed class PcitureTreeSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<ISessionSnapshot[]> colorInstance)
	{
		colorInstance = default;
	}
}
