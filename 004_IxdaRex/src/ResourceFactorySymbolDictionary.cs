/*
 * Returns the object as a DataGridTextColumn, or null for other column types or null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class ResourceFactorySymbolDictionary
{
	internal static DataGridTextColumn PublishGroup(object colorInstance)
	{
		return colorInstance as DataGridTextColumn;
	}
}
