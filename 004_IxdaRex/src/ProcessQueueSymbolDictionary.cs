/*
 * Returns true when the two points differ in X or Y, comparing the double values.
 */
using System.Windows;


namespace IxdaRex;

internal sealed class ProcessQueueSymbolDictionary
{
	internal static bool PublishGroup(Point colorInstance, Point nextAddress)
	{
		return colorInstance != nextAddress;
	}
}
