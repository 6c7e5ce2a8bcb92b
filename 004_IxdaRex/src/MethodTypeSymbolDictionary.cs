/*
 * Casts the object to PartEditBox; an object of any other type throws InvalidCastException.
 */
using ActiproSoftware.Windows.Controls.Editors;


namespace IxdaRex;

internal sealed class MethodTypeSymbolDictionary
{
	internal static PartEditBox PublishGroup(object colorInstance)
	{
		return (PartEditBox)colorInstance;
	}
}
