/*
 * Returns the object as a Button, or null when it is any other type.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PluginScopeSymbolDictionary
{
	internal static Button PublishGroup(object colorInstance)
	{
		return colorInstance as Button;
	}
}
