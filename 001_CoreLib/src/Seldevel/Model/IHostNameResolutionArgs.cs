/*
 * Identifies a host by collector ID and host ID and carries its alias and host names.
 */
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IHostNameResolutionArgs
	{
		[Member(1)]
		string CollectorID { get; set; }

		[Member(2)]
		int HostID { get; set; }

		[Member(3)]
		string AliasName { get; set; }

		[Member(4)]
		string HostName { get; set; }
	}
}
