/*
 * Returns the object as a FrameworkElement, or null when it is any other type.
 */
using System.Windows;


namespace IxdaRex;

internal sealed class PathSettingsSymbolDictionary
{
	internal static FrameworkElement PublishGroup(object colorInstance)
	{
		return colorInstance as FrameworkElement;
	}
}
