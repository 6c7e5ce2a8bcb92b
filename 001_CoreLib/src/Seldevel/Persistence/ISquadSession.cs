using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// One session of a squad.
	/// </summary>
	[Contract(1)]
	public interface ISquadSession
	{
		[Member(1)]
		int DbID { get; set; }

		[Member(2)]
		string SessionID { get; set; }

		[Member(3)]
		int SquadDbID { get; set; }

		[Member(4)]
		string ConfigID { get; set; }

		[Member(5)]
		int TraceInterval { get; set; }

		[Member(6)]
		int RunningState { get; set; }

		[Member(7)]
		string SentinelID { get; set; }
	}
}
