/*
 * Resets the caller's TaskAwaiter<ILicense> to default, so the variable no longer references the
 * awaited task.
 */
using System.Runtime.CompilerServices;
using Seldevel.Licensing;


namespace IxdaRex;

internal sealed class PartitionTreeSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<ILicense> colorInstance)
	{
		colorInstance = default;
	}
}
