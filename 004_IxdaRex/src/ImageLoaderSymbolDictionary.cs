/*
 * Returns the object as a ProcessManager, or null when it is not one.
 */
namespace IxdaRex;

internal sealed class ImageLoaderSymbolDictionary
{
	internal static ProcessManager PublishGroup(object colorInstance)
	{
		return colorInstance as ProcessManager;
	}
}
