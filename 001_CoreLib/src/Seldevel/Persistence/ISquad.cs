using System;
using Remoting;

namespace Seldevel.Persistence
{
	/// <summary>
	/// A squad: the group of sessions that run together.
	/// </summary>
	[Contract(1)]
	public interface ISquad
	{
		[Member(1)]
		int DbID { get; set; }

		[Member(2)]
		Guid Guid { get; set; }

		[Member(3)]
		DateTime CreatedTimestamp { get; set; }

		[Member(4)]
		string Description { get; set; }

		[Member(5)]
		bool IsCurrentlyRunning { get; set; }

		[Member(6)]
		bool Deletable { get; }

		[Member(7)]
		bool IsNewlyCreated { get; set; }

		[Member(8)]
		bool HasDefaultDescription { get; }

		[Member(9)]
		bool IsSentinelSquad { get; }
	}
}
