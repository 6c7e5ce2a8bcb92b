/*
 * Casts the object to SocketException; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Net.Sockets;


namespace IxdaRex;

internal sealed class ReferenceSetSymbolDictionary
{
	internal static SocketException PublishGroup(object colorInstance)
	{
		return (SocketException)colorInstance;
	}
}
