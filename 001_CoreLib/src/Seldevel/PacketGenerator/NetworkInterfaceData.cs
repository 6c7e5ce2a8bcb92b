using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CoreLib;

namespace Seldevel.PacketGenerator
{
	/// <summary>
	/// Describes the interface used to send probes: one network adapter, or the shared automatic
	/// instance.
	/// </summary>
	public class NetworkInterfaceData : MenuSerializer
	{

		private NetworkInterfaceData () {
			DisplayName = ViewTree.PublishGroup(57012);
			ID = PackageScope.colorInstance;
		}

		/// <summary>
		/// An adapter with its addresses; its display name is the one the names map gives its ID,
		/// else the adapter's own name.
		/// </summary>
		public NetworkInterfaceData (NetworkInterface networkInterface, UnicastIPAddressInformation[] addresses, System.Collections.Generic.Dictionary<string, string> names) {
			NetworkInterface = networkInterface;
			IPAddresses = addresses;
			FirstIPv4Address = System.Array.Find (addresses, a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
			FirstIPv6Address = System.Array.Find (addresses, a => a.Address.AddressFamily == AddressFamily.InterNetworkV6)?.Address;
			SupportsIPv4 = networkInterface.Supports (NetworkInterfaceComponent.IPv4);
			SupportsIPv6 = networkInterface.Supports (NetworkInterfaceComponent.IPv6);
			ID = networkInterface.Id;
			DisplayName = names != null && names.TryGetValue (ID, out var name) ? name : networkInterface.Name;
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
