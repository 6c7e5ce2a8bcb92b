using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.PropertyGrid;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;


namespace IxdaRex;

internal sealed class RegistryTreeSymbolDictionary
{
	internal static VoidHandler PublishGroup(object colorInstance)
	{
		// Direct cast: any object that is not a VoidHandler throws InvalidCastException, while
		// a null reference is returned unchanged.
		return (VoidHandler)colorInstance;
	}
}
