using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// What changed in a summary.
	/// </summary>
	[Contract(1)]
	public enum SummaryChangeType
	{
		HostAdded,
		HostRemoved,
		HostUpdated,
		HostIPChanged,
		CollectorPaused,
		CollectorStarted
	}
}
