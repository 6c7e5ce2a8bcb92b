/*
 * Resets the caller's TaskAwaiter<Task> to default, so the variable no longer references the
 * awaited task.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace IxdaRex;

internal sealed class ImageProviderSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<Task> colorInstance)
	{
		colorInstance = default;
	}
}
