/*
 * Returns the object as a CheckBox, or null when it is any other type.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class MenuCollectionSymbolDictionary
{
	internal static CheckBox PublishGroup(object colorInstance)
	{
		return colorInstance as CheckBox;
	}
}
