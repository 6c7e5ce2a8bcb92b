/*
 * Casts the object to IComment; a non-implementing object throws InvalidCastException, and null
 * returns null.
 */
using Seldevel.Model;


namespace IxdaRex;

internal sealed class NodeQueueSymbolDictionary
{
	internal static IComment PublishGroup(object colorInstance)
	{
		return (IComment)colorInstance;
	}
}
