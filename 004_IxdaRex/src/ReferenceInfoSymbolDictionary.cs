/*
 * Casts the object to Menu; a non-Menu throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class ReferenceInfoSymbolDictionary
{
	internal static Menu PublishGroup(object colorInstance)
	{
		return (Menu)colorInstance;
	}
}
