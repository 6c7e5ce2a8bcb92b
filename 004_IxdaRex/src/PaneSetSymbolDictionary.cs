/*
 * Casts the object to ColumnDefinition; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PaneSetSymbolDictionary
{
	internal static ColumnDefinition PublishGroup(object colorInstance)
	{
		return (ColumnDefinition)colorInstance;
	}
}
