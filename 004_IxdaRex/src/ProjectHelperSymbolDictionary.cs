/*
 * Resets the caller's TaskAwaiter<ISentinelConnectionInfo> to default, so the variable no longer
 * references the awaited task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Model;


namespace IxdaRex;

internal sealed class ProjectHelperSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<ISentinelConnectionInfo> colorInstance)
	{
		colorInstance = default;
	}
}
