/*
 * Returns the object as a Separator, or null when it is any other type.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PathTreeSymbolDictionary
{
	internal static Separator PublishGroup(object colorInstance)
	{
		return colorInstance as Separator;
	}
}
