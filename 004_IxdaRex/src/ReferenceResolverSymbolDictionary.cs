/*
 * Casts the object to StatusBar; a non-StatusBar throws InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls.Primitives;


namespace IxdaRex;

internal sealed class ReferenceResolverSymbolDictionary
{
	internal static StatusBar PublishGroup(object colorInstance)
	{
		return (StatusBar)colorInstance;
	}
}
