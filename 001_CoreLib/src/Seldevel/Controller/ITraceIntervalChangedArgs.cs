/*
 * Carries a collector's ID together with its trace interval as a TimeSpan.
 */
using System;
using Remoting;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ITraceIntervalChangedArgs
	{
		[Member(1)]
		TimeSpan Interval { get; set; }

		[Member(2)]
		String CollectorID { get; set; }
	}
}
