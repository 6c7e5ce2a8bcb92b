/*
 * Resets the caller's TaskAwaiter<OutlineProvider> to default, so the variable no longer
 * references the awaited task.
 */
using System.Runtime.CompilerServices;


namespace IxdaRex;

internal sealed class ReferenceSettingsSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<OutlineProvider> colorInstance)
	{
		colorInstance = default;
	}
}
