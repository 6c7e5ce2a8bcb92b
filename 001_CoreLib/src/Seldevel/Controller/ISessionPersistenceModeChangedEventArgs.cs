/*
 * Reports a SessionPersistenceMode change by carrying both the old mode and the new mode.
 */
using Remoting;
using Seldevel.Common;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISessionPersistenceModeChangedEventArgs
	{
		[Member(1)]
		SessionPersistenceMode OldMode { get; set; }

		[Member(2)]
		SessionPersistenceMode NewMode { get; set; }
	}
}
