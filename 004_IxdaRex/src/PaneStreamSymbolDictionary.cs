/*
 * Returns the object as an ItemsControl, including derived controls, or null for anything else.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PaneStreamSymbolDictionary
{
	internal static ItemsControl PublishGroup(object colorInstance)
	{
		return colorInstance as ItemsControl;
	}
}
