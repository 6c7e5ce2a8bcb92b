/*
 * Casts the object to ImageEventArgs; an object of any other type throws InvalidCastException.
 */
namespace IxdaRex;

internal sealed class PluginTypeSymbolDictionary
{
	internal static ImageEventArgs PublishGroup(object colorInstance)
	{
		return (ImageEventArgs)colorInstance;
	}
}
