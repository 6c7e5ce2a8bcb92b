/*
 * Returns the object as a ToolbarInfo, or null when it is any other type.
 */
namespace IxdaRex;

internal sealed class RegistrySetSymbolDictionary
{
	internal static ToolbarInfo PublishGroup(object colorInstance)
	{
		return colorInstance as ToolbarInfo;
	}
}
