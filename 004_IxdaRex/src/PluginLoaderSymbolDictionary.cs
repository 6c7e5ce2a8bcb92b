/*
 * Tests whether the first DateTime is at or after the second, comparing ticks and ignoring Kind.
 */
using System;


namespace IxdaRex;

internal sealed class PluginLoaderSymbolDictionary
{
	internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress)
	{
		return colorInstance >= nextAddress;
	}
}
