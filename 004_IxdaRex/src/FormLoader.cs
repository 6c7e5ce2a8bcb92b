/*
 * Extension method that reads the TCP port from a packet's generator settings, treating them as
 * TextFileDictionary.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	static class FormLoader
	{
		public static ushort PublishGroup(this PacketInformation packet)
		{
			return (packet.GeneratorSettings as TextFileDictionary).TCPPort;
		}
	}
}
