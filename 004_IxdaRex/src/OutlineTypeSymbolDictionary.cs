/*
 * Casts the object to GridView; a non-GridView throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class OutlineTypeSymbolDictionary
{
	internal static GridView PublishGroup(object colorInstance)
	{
		return (GridView)colorInstance;
	}
}
