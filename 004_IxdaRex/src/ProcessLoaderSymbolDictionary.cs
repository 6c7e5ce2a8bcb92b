/*
 * Casts the object to EventHandler<RoutedEventArgs>; an incompatible object throws
 * InvalidCastException, while null passes through unchanged.
 */
using System;
using System.Windows;


namespace IxdaRex;

internal sealed class ProcessLoaderSymbolDictionary
{
	internal static EventHandler<RoutedEventArgs> PublishGroup(object colorInstance)
	{
		return (EventHandler<RoutedEventArgs>)colorInstance;
	}
}
