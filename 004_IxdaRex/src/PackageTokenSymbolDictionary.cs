/*
 * Allocates colorInstance default DeviceInfoColumnType elements; a negative length throws
 * OverflowException.
 */
using Seldevel.NetworkDiscovery;


namespace IxdaRex;

internal sealed class PackageTokenSymbolDictionary
{
	internal static DeviceInfoColumnType[] PublishGroup(int colorInstance)
	{
		return new DeviceInfoColumnType[colorInstance];
	}
}
