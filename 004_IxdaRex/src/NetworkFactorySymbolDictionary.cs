/*
 * Casts the object to FrameworkElement; a non-FrameworkElement throws InvalidCastException, and
 * null returns null.
 */
using System.Windows;


namespace IxdaRex;

internal sealed class NetworkFactorySymbolDictionary
{
	internal static FrameworkElement PublishGroup(object colorInstance)
	{
		return (FrameworkElement)colorInstance;
	}
}
