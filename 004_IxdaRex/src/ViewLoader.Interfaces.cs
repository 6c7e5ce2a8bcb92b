using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public partial class ViewLoader
	{
		private partial class IconList
		{
			/// <summary>
			/// IPv4 frames can be sent: the interface has an IPv4 address and a gateway for it.
			/// </summary>
			public bool CanSendIPv4 => SourceIPAddressIPv4 != null && GatewayMacAddressIPv4 != null;

			/// <summary>
			/// IPv6 frames can be sent: the interface has an IPv6 address and a gateway for it.
			/// </summary>
			public bool CanSendIPv6 => SourceIPAddressIPv6 != null && GatewayMacAddressIPv6 != null;
		}

		/// <summary>
		/// The interface the probe goes out on (the kernel's default for the target, or the one it
		/// is bound to) and its capture. When the interface is missing or lacks the target's address
		/// family, the probe is reported as timed out here and null is returned.
		/// </summary>
		private NetworkInterface ToggleStream(PacketInformation packetInformation, out IconList capture)
		{
			capture = null;
			NetworkInterface networkInterface;
			if (string.IsNullOrEmpty(packetInformation.NetworkInterface) || string.Equals(packetInformation.NetworkInterface, "Default"))
			{
				networkInterface = ToolbarProvider.ClearMenuItem(packetInformation.TargetAddress);
			}
			else
			{
				var bindInterface = toolbarConverter.FindXmlFile(packetInformation.NetworkInterface);
				bool supported = bindInterface != null && (packetInformation.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? bindInterface.SupportsIPv4 : bindInterface.SupportsIPv6);
				networkInterface = supported ? bindInterface.NetworkInterface : null;
			}
			if (networkInterface == null)
			{
				packetInformation.SetDidTimeout("Could not find interface");
				packetResponse(this, packetInformation);
				return null;
			}
			capture = GetInterfaceCapture(networkInterface);
			return networkInterface;
		}
	}
}
