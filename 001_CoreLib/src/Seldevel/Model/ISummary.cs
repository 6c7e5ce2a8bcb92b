/*
 * Describes summaries that group target hosts from collectors so that their data can be viewed
 * together. ISummary holds its hosts as ISummaryItem entries keyed by collector ID and host ID,
 * along with its IDs, name, configuration and all-targets flag, and raises events for hop, host,
 * collector and summary changes. ISummaryDetails repeats the stored fields without the events or
 * methods, and adds property-change notification and a read-only Deletable flag.
 * ISummaryChangedEventArgs reports what kind of change happened and to which host, collector and
 * summary.
 */
using System;
using System.Collections.Generic;
using CoreLib;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface ISummary : IDisposable
	{
		event AspectConverter TraceHopEvent;
		event DiskFactory HostNameResolved;
		event ProjectInvoker TargetHostChanged;
		event ClientEventArgs SummaryChanged;
		event DockingPaneConverter SummaryRenamed;
		event DatabaseToken CollectorConfigurationChanged;
		event EmulatorProvider CollectorStatusChanged;
		event StreamDesigner CollectorTraceIntervalChanged;

		[Member(1)]
		string ContractID { get; set; }

		[Member(2)]
		List<ISummaryItem> Hosts { get; set; }

		[Member(3)]
		Boolean IsAllTargets { get; set; }

		[Member(4)]
		String UniqueID { get; set; }

		[Member(5)]
		String Name { get; set; }

		[Member(6)]
		Int32 DbID { get; set; }

		[Member(7)]
		string ConfigurationID { get; set; }

		/// <summary>
		/// The configuration can be set synchronously, or through SetConfigIDAsync, which returns a
		/// Task.
		/// </summary>
		void SetConfigID(String configID);
		System.Threading.Tasks.Task SetConfigIDAsync(String configID);
		void AddHost(String collectorID, Int32 hostID);
		void RemoveHost(string collectorID, int hostID);
		/// <summary>
		/// RemoveAllHostsFromSession takes a session ID, whereas AddHost and RemoveHost take
		/// collector IDs.
		/// </summary>
		void RemoveAllHostsFromSession(string sessionID);
		void SetName(String NewName);
		Boolean AnyRequireEntireDataAggregation();
	}

	[Contract(1)]
	public interface ISummaryChangedEventArgs
	{
		[Member(1)]
		SummaryChangeType ChangeType { get; set; }

		[Member(2)]
		int HostID { get; set; }

		[Member(3)]
		string CollectorID { get; set; }

		[Member(4)]
		string SummaryGuid { get; set; }
	}

	[Contract(1)]
	public interface ISummaryDetails : System.ComponentModel.INotifyPropertyChanged
	{
		[Member(1)]
		Boolean IsAllTargets { get; set; }

		[Member(2)]
		String UniqueID { get; set; }

		[Member(3)]
		String Name { get; set; }

		[Member(4)]
		Int32 DbID { get; set; }

		[Member(5)]
		string ConfigurationID { get; set; }

		[Member(6)]
		List<ISummaryItem> Hosts { get; set; }

		Boolean Deletable { get; }

	}

	[Contract(1)]
	public interface ISummaryItem
	{
		[Member(1)]
		string CollectorID { get; set; }

		[Member(2)]
		int HostID { get; set; }

		[Member(3)]
		Int32 DbID { get; set; }
	}
}
