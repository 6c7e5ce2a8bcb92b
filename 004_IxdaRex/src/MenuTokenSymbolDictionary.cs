/*
 * Casts the object to Image; a non-Image throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class MenuTokenSymbolDictionary
{
	internal static Image PublishGroup(object colorInstance)
	{
		return (Image)colorInstance;
	}
}
