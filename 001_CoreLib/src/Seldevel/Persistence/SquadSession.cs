/*
 * A record linking a session ID to a squad through SquadDbID, with settable values only and no
 * logic.
 */
using System.Linq;

namespace Seldevel.Persistence
{
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class SquadSession : ISquadSession
	{
		public SquadSession()
		{
		}

		public int DbID { get; set; }
		public string SessionID { get; set; }
		public int SquadDbID { get; set; }
		public string ConfigID { get; set; }
		public int TraceInterval { get; set; }
		public int RunningState { get; set; }
		public string SentinelID { get; set; }
	}
}
