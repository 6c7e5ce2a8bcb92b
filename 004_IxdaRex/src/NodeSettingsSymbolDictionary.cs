/*
 * Resets the caller's Thickness to default, with all four sides set to zero.
 */
using System.Windows;


namespace IxdaRex;

internal sealed class NodeSettingsSymbolDictionary
{
	internal static void PublishGroup(ref Thickness colorInstance)
	{
		colorInstance = default;
	}
}
