/*
 * Allocates a double array of length colorInstance with every element 0.0; a negative length
 * throws OverflowException.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text;


namespace IxdaRex;

internal sealed class MenuStack
{
	internal static double[] PublishGroup(int colorInstance)
	{
		return new double[colorInstance];
	}
}
