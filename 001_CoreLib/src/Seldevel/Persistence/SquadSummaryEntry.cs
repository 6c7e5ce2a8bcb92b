/*
 * One summary row tying a session and a host to a summary through SummaryDbID, with properties
 * only.
 */
namespace Seldevel.Persistence
{
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class SquadSummaryEntry : ISquadSummaryEntry
	{
		public SquadSummaryEntry()
		{
		}

		public int DbID { get; set; }
		public int SummaryDbID { get; set; }
		public int SquadDbID { get; set; }
		public string SessionID { get; set; }
		public int HostID { get; set; }
	}
}
