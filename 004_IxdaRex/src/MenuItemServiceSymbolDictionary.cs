/*
 * Returns the object as a PaneSettings, or null when it is any other type.
 */
namespace IxdaRex;

internal sealed class MenuItemServiceSymbolDictionary
{
	internal static PaneSettings PublishGroup(object colorInstance)
	{
		return colorInstance as PaneSettings;
	}
}
