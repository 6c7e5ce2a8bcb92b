using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// How far a session has been synced with the hub: each Last*ID is the newest item of its kind
	/// already sent.
	/// </summary>
	[Contract(1)]
	public interface ISessionSyncState
	{
		[Member(1)]
		long HubSessionID { get; set; }

		[Member(2)]
		long HubSentinelID { get; set; }

		[Member(3)]
		string SessionUniqueID { get; set; }

		[Member(4)]
		long LastCommentUpdateID { get; set; }

		[Member(5)]
		long LastExceptionBundleID { get; set; }

		[Member(6)]
		long LastHostUpdateID { get; set; }

		[Member(7)]
		long LastRouteID { get; set; }

		[Member(8)]
		long LastSampleSetID { get; set; }
	}
}
