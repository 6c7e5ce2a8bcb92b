/*
 * Casts the object to DockSite; an object of any other type throws InvalidCastException.
 */
using ActiproSoftware.Windows.Controls.Docking;


namespace IxdaRex;

internal sealed class PageEventArgsSymbolDictionary
{
	internal static DockSite PublishGroup(object colorInstance)
	{
		return (DockSite)colorInstance;
	}
}
