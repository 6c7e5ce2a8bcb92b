/*
 * Casts the object to a WPF Rectangle shape; other types throw InvalidCastException, and null
 * returns null.
 */
using System.Windows.Shapes;


namespace IxdaRex;

internal sealed class OutlineTableSymbolDictionary
{
	internal static Rectangle PublishGroup(object colorInstance)
	{
		return (Rectangle)colorInstance;
	}
}
