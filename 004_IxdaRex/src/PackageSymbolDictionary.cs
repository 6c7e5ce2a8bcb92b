/*
 * Casts the object to SyntaxEditor; an object of any other type throws InvalidCastException.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;


namespace IxdaRex;

internal sealed class PackageSymbolDictionary
{
	internal static SyntaxEditor PublishGroup(object colorInstance)
	{
		return (SyntaxEditor)colorInstance;
	}
}
