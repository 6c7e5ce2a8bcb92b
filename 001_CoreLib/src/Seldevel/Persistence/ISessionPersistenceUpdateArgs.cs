using Remoting;

namespace Seldevel.Persistence
{
	[Contract(1)]
	public interface ISessionPersistenceUpdateArgs
	{
		[Member(1)]
		string SessionID { get; set; }

		[Member(2)]
		SessionPersistenceUpdateType UpdateType { get; set; }
	}
}
