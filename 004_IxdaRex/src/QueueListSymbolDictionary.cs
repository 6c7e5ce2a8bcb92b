/*
 * Allocates a Task array of length colorInstance with every slot null; a negative length throws.
 */
using System.Threading.Tasks;


namespace IxdaRex;

internal sealed class QueueListSymbolDictionary
{
	internal static Task[] PublishGroup(int colorInstance)
	{
		return new Task[colorInstance];
	}
}
