/*
 * Casts the object to Viewbox; a non-Viewbox throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class IconDesigner
{
	internal static Viewbox PublishGroup(object colorInstance)
	{
		return (Viewbox)colorInstance;
	}
}
