/*
 * Casts the object to StatusBarItem; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls.Primitives;


namespace IxdaRex;

internal sealed class ProjectEditorSymbolDictionary
{
	internal static StatusBarItem PublishGroup(object colorInstance)
	{
		return (StatusBarItem)colorInstance;
	}
}
