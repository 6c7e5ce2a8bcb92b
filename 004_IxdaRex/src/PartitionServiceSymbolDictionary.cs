/*
 * Returns the object as a SocketException, or null for null or any other type.
 */
using System.Net.Sockets;


namespace IxdaRex;

internal sealed class PartitionServiceSymbolDictionary
{
	internal static SocketException PublishGroup(object colorInstance)
	{
		return colorInstance as SocketException;
	}
}
