/*
 * Compares two strings ordinally by value; null counts as different from an empty string.
 */
namespace IxdaRex;

internal sealed class PcitureTable
{
	internal static bool PublishGroup(string colorInstance, string nextAddress)
	{
		return colorInstance != nextAddress;
	}
}
