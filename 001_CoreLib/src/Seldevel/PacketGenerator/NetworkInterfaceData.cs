using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;

namespace Seldevel.PacketGenerator
{
	/// <summary>
	/// Describes the interface used to send probes; only the shared automatic instance can be built
	/// from this class.
	/// </summary>
	public class NetworkInterfaceData : MenuSerializer
	{

		private NetworkInterfaceData () {
			DisplayName = ViewTree.PublishGroup(57012);
			ID = PackageScope.colorInstance;
		}

		/// <summary>
		/// Shared instance with no interface or addresses set; its ID and DisplayName come from the
		/// constructor.
		/// </summary>
		public static readonly NetworkInterfaceData AutomaticNetworkInterface = new NetworkInterfaceData ();

		public NetworkInterface NetworkInterface { get; }

		public UnicastIPAddressInformation[] IPAddresses { get; }

		public bool SupportsIPv6 { get; }

		public bool SupportsIPv4 { get; }

		public IPAddress FirstIPv4Address { get; }

		public IPAddress FirstIPv6Address { get; }

		public string ID { get; }

		public string DisplayName { get; }

	}
}
