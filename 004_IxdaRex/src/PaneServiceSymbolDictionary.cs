/*
 * Allocates a Point array of length colorInstance, each point (0, 0); a negative length throws
 * OverflowException.
 */
using System.Windows;


namespace IxdaRex;

internal sealed class PaneServiceSymbolDictionary
{
	internal static Point[] PublishGroup(int colorInstance)
	{
		return new Point[colorInstance];
	}
}
