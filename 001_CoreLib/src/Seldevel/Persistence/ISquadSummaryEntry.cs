using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// One host of a squad summary.
	/// </summary>
	[Contract(1)]
	public interface ISquadSummaryEntry
	{
		[Member(1)]
		int DbID { get; set; }

		[Member(2)]
		int SummaryDbID { get; set; }

		[Member(3)]
		int SquadDbID { get; set; }

		[Member(4)]
		string SessionID { get; set; }

		[Member(5)]
		int HostID { get; set; }
	}
}
