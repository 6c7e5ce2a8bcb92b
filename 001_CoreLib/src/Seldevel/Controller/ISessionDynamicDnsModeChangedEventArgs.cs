/*
 * Reports a session's DynamicDnsMode change as the old and new modes.
 */
using Remoting;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISessionDynamicDnsModeChangedEventArgs
	{
		[Member(1)]
		DynamicDnsMode OldMode { get; set; }

		[Member(2)]
		DynamicDnsMode NewMode { get; set; }
	}
}
