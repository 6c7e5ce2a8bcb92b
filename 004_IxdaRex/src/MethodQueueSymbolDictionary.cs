/*
 * Casts the object to SharedConfiguration; an object of any other type throws
 * InvalidCastException.
 */
using Seldevel.Settings;


namespace IxdaRex;

internal sealed class MethodQueueSymbolDictionary
{
	internal static SharedConfiguration PublishGroup(object colorInstance)
	{
		return (SharedConfiguration)colorInstance;
	}
}
