/*
 * Resets the caller's TaskAwaiter<Task<string>> to default, so the variable no longer references
 * the awaited outer task.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace IxdaRex;

internal sealed class PartitionEditorSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<Task<string>> colorInstance)
	{
		colorInstance = default;
	}
}
