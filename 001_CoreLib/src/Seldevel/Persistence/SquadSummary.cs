/*
 * A summary record for one squad.
 */
using System;
using System.Collections.Generic;
using Utils;

namespace Seldevel.Persistence
{
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class SquadSummary : ISquadSummary
	{
		// implementation of ISquadSummary
		public int DbID
		{
			get;
			set;
		}

		public bool IsAllTargets
		{
			get;
			set;
		}

		public Guid Guid
		{
			get;
			set;
		}
		
		public int SquadDbID
		{
			get;
			set;
		}
		
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Starts as an empty list, so a new summary can take entries without a null check. The
		/// setter can still replace the list.
		/// </summary>
		public List<ISquadSummaryEntry> Entries
		{
			get;
			set;
		} = new List<ISquadSummaryEntry>();

		public SquadSummary()
		{
		}
	}
}
