/*
 * Casts the object to EditorSearchView; an object of any other type throws InvalidCastException
 * instead of yielding null.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.Primitives;


namespace IxdaRex;

internal sealed class MemoryServiceSymbolDictionary
{
	internal static EditorSearchView PublishGroup(object colorInstance)
	{
		return (EditorSearchView)colorInstance;
	}
}
