using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Data;
using ActiproSoftware.Windows.Media;
using ActiproSoftware.Windows.Controls.PropertyGrid;
using ActiproSoftware.Windows.Controls.PropertyGrid.Controls;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using ActiproSoftware.ComponentModel;


namespace IxdaRex;

internal sealed class RegistryTreeSymbolDictionary
{
	internal static PageDictionary PublishGroup(object colorInstance)
	{
		// Direct cast: any object that is not a PageDictionary throws InvalidCastException, while
		// a null reference is returned unchanged.
		return (PageDictionary)colorInstance;
	}
}
