/*
 * Allocates colorInstance default Assembly elements, all null; a negative length throws
 * OverflowException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class ResourceQueueSymbolDictionary
{
	internal static Assembly[] PublishGroup(int colorInstance)
	{
		return new Assembly[colorInstance];
	}
}
