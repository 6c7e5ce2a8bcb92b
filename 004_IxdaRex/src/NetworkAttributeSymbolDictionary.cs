/*
 * Casts the object to DockingPaneEventArgs; an object of any other type throws
 * InvalidCastException.
 */
using ActiproSoftware.Windows.Controls.Docking;


namespace IxdaRex;

internal sealed class NetworkAttributeSymbolDictionary
{
	internal static DockingPaneEventArgs PublishGroup(object colorInstance)
	{
		return (DockingPaneEventArgs)colorInstance;
	}
}
