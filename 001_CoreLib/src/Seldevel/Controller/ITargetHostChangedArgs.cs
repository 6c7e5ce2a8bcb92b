/*
 * Identifies a target host by collector ID and host ID, with its IPAddress.
 */
using Remoting;
using System.Net;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ITargetHostChangedArgs
	{
		[Member(1)]
		string CollectorID { get; set; }
		[Member(2)]
		int HostID { get; set; }
		[Member(3)]
		IPAddress IPAddress { get; set; }
	}
} 
