/*
 * Returns the RuntimeTypeHandle of FrameworkElement, which typeof fixes at compile time.
 */
using System;
using System.Windows;


namespace IxdaRex;

internal sealed class PcitureDictionarySymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(FrameworkElement).TypeHandle;
	}
}
