using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// How a session is kept: not at all, ad hoc (kept while it is in use, then dropped), or in
	/// the local store.
	/// </summary>
	[Contract(1)]
	public enum SessionPersistenceMode
	{
		DontPersist,
		AdHoc,
		PersistLocally
	}

	[Contract(1)]
	public enum SessionState
	{
		Unknown,
		Pause
	}

	[Contract(1)]
	public enum SessionPersistenceUpdateType
	{
		NewSessionPersisted,
		SessionDeleted
	}
}
