/*
 * Resets the caller's TimeSpan to default, which equals TimeSpan.Zero.
 */
using System;


namespace IxdaRex;

internal sealed class MemorySetSymbolDictionary
{
	internal static void PublishGroup(ref TimeSpan colorInstance)
	{
		colorInstance = default;
	}
}
