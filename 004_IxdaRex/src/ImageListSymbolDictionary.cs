/*
 * Casts the object to a Run; any other type throws InvalidCastException, and null returns null.
 */
using System.Windows.Documents;


namespace IxdaRex;

internal sealed class ImageListSymbolDictionary
{
	internal static Run PublishGroup(object colorInstance)
	{
		return (Run)colorInstance;
	}
}
