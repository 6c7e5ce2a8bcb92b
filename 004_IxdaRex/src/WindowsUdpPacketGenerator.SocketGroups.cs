using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public partial class WindowsUdpPacketGenerator
    {
        private partial class InterfaceSocketGroups
        {
            /// <summary>
            /// The group of the probe's address family and port range with a free port, taken for
            /// the probe. When every group is full, a new one is opened on the interface's address
            /// and the receive thread is told to wait on its event too.
            /// </summary>
            public SocketGroup PublishGroup(PacketInformation packetInformation, out ushort port)
            {
                ushort startPort = 0, endPort = 0;
                packetInformation.GetTargetPortRange(ref startPort, ref endPort);
                var groups = packetInformation.IsIPv6 ? SocketsIPv6 : SocketsIPv4;
                foreach (SocketGroup group in groups)
                {
                    if (group.MatchesPortRange(ref startPort, ref endPort))
                    {
                        port = group.AssignPort(packetInformation);
                        if (port != 0)
                            return group;
                    }
                }

                var addressFamily = packetInformation.TargetAddress.AddressFamily;
                var socket = new Socket(addressFamily, SocketType.Dgram, ProtocolType.Udp) { Blocking = false };
                socket.Bind(new IPEndPoint(IconTable.PublishGroup(networkInterface, addressFamily), 0));
                var created = new SocketGroup(startPort, endPort) { Socket = socket, WsaEvent = ToolbarProvider.UncheckPane() };
                ToolbarProvider.DisableDatabase(socket.Handle, created.WsaEvent, ToolbarProvider.ComponentSerializer.nextAddress);
                groups.Add(created);
                SocketChanged?.Invoke(created);
                port = created.AssignPort(packetInformation);
                return created;
            }
        }
    }
}
