/*
 * Clears the caller's nullable Rect, so its HasValue becomes false.
 */
using System.Runtime.CompilerServices;
using System.Windows;


namespace IxdaRex;

internal sealed class PluginHelperSymbolDictionary
{
	internal static void PublishGroup(ref Rect? colorInstance)
	{
		colorInstance = default;
	}
}
