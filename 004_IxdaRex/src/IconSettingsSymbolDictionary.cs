/*
 * Casts the object to ComboBoxItem; a non-ComboBoxItem throws InvalidCastException, and null
 * returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class IconSettingsSymbolDictionary
{
	internal static ComboBoxItem PublishGroup(object colorInstance)
	{
		return (ComboBoxItem)colorInstance;
	}
}
