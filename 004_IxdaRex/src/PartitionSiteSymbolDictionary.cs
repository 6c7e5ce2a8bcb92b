/*
 * Allocates colorInstance default PacketInformation elements; a negative length throws
 * OverflowException.
 */
using Seldevel.PacketGenerator;


namespace IxdaRex;

internal sealed class PartitionSiteSymbolDictionary
{
	internal static PacketInformation[] PublishGroup(int colorInstance)
	{
		return new PacketInformation[colorInstance];
	}
}
