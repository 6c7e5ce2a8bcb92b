/*
 * Casts the object to GroupEventArgs; an object of any other type throws InvalidCastException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PathLoaderSymbolDictionary
{
	internal static GroupEventArgs PublishGroup(object colorInstance)
	{
		return (GroupEventArgs)colorInstance;
	}
}
