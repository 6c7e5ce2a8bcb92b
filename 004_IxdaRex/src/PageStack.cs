/*
 * Casts the object to ComboBox; a non-ComboBox throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PageStack
{
	internal static ComboBox PublishGroup(object colorInstance)
	{
		return (ComboBox)colorInstance;
	}
}
