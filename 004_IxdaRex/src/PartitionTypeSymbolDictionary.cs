/*
 * Allocates an int array of length colorInstance, all zero; a negative length throws
 * OverflowException.
 */
namespace IxdaRex;

internal sealed class PartitionTypeSymbolDictionary
{
	internal static int[] PublishGroup(int colorInstance)
	{
		return new int[colorInstance];
	}
}
