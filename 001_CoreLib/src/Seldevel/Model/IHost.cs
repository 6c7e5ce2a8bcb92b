/*
 * Describes a host by numeric ID, IP address, host name and alias, with read-only derived names, a
 * text form and an emptiness check.
 */
using System.Net;
using CoreLib;
using Remoting;
using Seldevel.Settings;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IHost
	{
		[Member(1)]
		[ConfigHelper]
		int HostID { get; set; }

		[Member(2)]
		IPAddress IPAddress { get; set; }

		[Member(3)]
		string HostName { get; set; }

		[Member(4)]
		string AliasName { get; set; }

		string PreferredName { get; }

		string FullDisplayName { get; }

		string ToText();

		bool IsEmpty();
	}
}
