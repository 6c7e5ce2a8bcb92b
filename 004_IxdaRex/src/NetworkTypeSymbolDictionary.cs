/*
 * Casts the object to RowDefinition; any other type throws InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class NetworkTypeSymbolDictionary
{
	internal static RowDefinition PublishGroup(object colorInstance)
	{
		return (RowDefinition)colorInstance;
	}
}
