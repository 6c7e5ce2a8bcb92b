using System;
using System.Collections.Generic;
using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// A summary kept with a squad, and its entries.
	/// </summary>
	[Contract(1)]
	public interface ISquadSummary
	{
		[Member(1)]
		int DbID { get; set; }

		[Member(2)]
		bool IsAllTargets { get; set; }

		[Member(3)]
		Guid Guid { get; set; }

		[Member(4)]
		int SquadDbID { get; set; }

		[Member(5)]
		string Description { get; set; }

		[Member(6)]
		List<ISquadSummaryEntry> Entries { get; set; }
	}
}
