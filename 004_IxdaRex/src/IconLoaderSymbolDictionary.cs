/*
 * Resets the caller's TaskAwaiter<VectorContext> to default, so the variable no longer references
 * any task.
 */
using System.Runtime.CompilerServices;
using CoreLib;


namespace IxdaRex;

internal sealed class IconLoaderSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<VectorContext> colorInstance)
	{
		colorInstance = default;
	}
}
