/*
 * Casts the object to DockPanel; a non-DockPanel throws InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PackageManagerSymbolDictionary
{
	internal static DockPanel PublishGroup(object colorInstance)
	{
		return (DockPanel)colorInstance;
	}
}
