/*
 * Returns the object as a QueueResolver, or null when it is any other type.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PathEventArgsSymbolDictionary
{
	internal static QueueResolver PublishGroup(object colorInstance)
	{
		return colorInstance as QueueResolver;
	}
}
