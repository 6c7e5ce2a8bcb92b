/*
 * Marks a host-identity type for Msgpack construction. The implicit conversion from ViewScope
 * copies alias, ID, IP address and host name into a new instance.
 */
using System.Xml.Serialization;

using Seldevel.Model;

using Remoting;

namespace CoreLib
{
    [ConstructClass(ConstructType.Msgpack)]
    public class ClientLicense : BasicHost
	{
		public ClientLicense()
			: base()
		{
		}

		public static implicit operator ClientLicense(ViewScope host)
		{
			return new ClientLicense() { AliasName = host.AliasName, HostID = host.HostID, IPAddress = host.IPAddress, HostName = host.HostName };
		}

		public static implicit operator ViewScope(ClientLicense license)
		{
			return null;
		}
	}
}
