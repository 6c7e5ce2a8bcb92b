/*
 * Names the collector and configuration IDs involved in a settings change.
 */
using System;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface ISettingsChangedEventArgs
	{
		[Member(1)]
		String CollectorID { get; set; }

		[Member(2)]
		String ConfigID { get; set; }
	}
}
