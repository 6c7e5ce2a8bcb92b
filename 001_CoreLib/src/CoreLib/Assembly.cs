/*
 * Holds one session's snapshot as plain settable properties, filled either one by one or all at
 * once by the long constructor. It also derives three display strings on every read, with no
 * caching. TargetName and DisplayName parse TargetDescription again each time. DisplayDate picks
 * one of three localized formats from StartTime and EndTime.
 */
using System;
using System.Linq;
using System.Net;
using Seldevel.Controller;
using Remoting;
using Utils;

namespace CoreLib
{
	[ConstructClass(ConstructType.All)]
	public class Assembly : Seldevel.Persistence.ISessionSnapshot
	{
		/// <summary>
		/// Leaves every property at its default, so callers fill the object through the setters.
		/// </summary>
		public Assembly()
		{
		}

		/// <summary>
		/// Copies each argument to its matching property, and State is Unknown when omitted.
		/// HasSamples has no parameter, so it stays false until set.
		/// </summary>
		public Assembly(long dbId, string sessionId, DateTime startTime, DateTime endTime, string originalTarget, string targetDescription, IPAddress targetIp, Seldevel.Persistence.SessionPersistenceMode persistenceMode, int adHocLoadCycles, int sampleCount, DynamicDnsMode dynamicDnsMode, string magnetoId, string sentinelId, long hubSentinelId, long hubSessionId, CollectorMode collectorMode, Seldevel.Persistence.SessionState state = Seldevel.Persistence.SessionState.Unknown)
		{
			DbID = dbId;
			SessionID = sessionId;
			StartTime = startTime;
			EndTime = endTime;
			TargetDescription = targetDescription;
			OriginalTarget = originalTarget;
			TargetIP = targetIp;
			PersistenceMode = persistenceMode;
			AdHocLoadCycles = adHocLoadCycles;
			SampleCount = sampleCount;
			DynamicDnsMode = dynamicDnsMode;
			SentinelID = sentinelId;
			HubSentinelID = hubSentinelId;
			HubSessionID = hubSessionId;
			MagnetoID = magnetoId;
			CollectorMode = collectorMode;
			HubSessionID = hubSessionId;
			State = state;
		}

		// implementation of ISessionSnapshot

		public long DbID
		{
			set;
			get;
		}
		public string SessionID
		{
			set;
			get;
		}
		public DateTime StartTime
		{
			set;
			get;
		}
		public DateTime EndTime
		{
			set;
			get;
		}
		public IPAddress TargetIP
		{
			set;
			get;
		}
		public Seldevel.Persistence.SessionPersistenceMode PersistenceMode
		{
			set;
			get;
		}
		public DynamicDnsMode DynamicDnsMode
		{
			set;
			get;
		}
		public string SentinelID
		{
			set;
			get;
		}
		public string MagnetoID
		{
			set;
			get;
		}
		public long HubSessionID
		{
			set;
			get;
		}
		public long HubSentinelID
		{
			set;
			get;
		}
		public CollectorMode CollectorMode
		{
			set;
			get;
		}
		public int AdHocLoadCycles
		{
			set;
			get;
		}

		/// <summary>
		/// The constructor's int argument widens into this long without loss.
		/// </summary>
		public long SampleCount
		{
			set;
			get;
		}

		public bool HasSamples
		{
			set;
			get;
		}
		public string TargetDescription
		{
			set;
			get;
		}
		public string OriginalTarget
		{
			set;
			get;
		}

		public string TargetName
		{
			get
			{
				// Changing TargetDescription changes this result on the next read.
				return PageProvider.Parse(TargetDescription).PrefixFriendlyName;
			}
		}
		public string DisplayName
		{
			get
			{
				return PageProvider.Parse(TargetDescription).FullUnparsedEnhanced;
			}
		}

		public Seldevel.Persistence.SessionState State
		{
			set;
			get;
		}

		public string DisplayDate
		{
			get
			{
				// Output uses local time and the current UI culture's short date and time
				// patterns. The two tests below still receive the stored StartTime and EndTime,
				// not the local copies.
				var culture = System.Globalization.CultureInfo.CurrentUICulture;
				var start = StartTime.ToLocalTime();
				var end = EndTime.ToLocalTime();
				
				// The first test gets the full timestamps, and when it passes only the start date
				// and start time are shown.
				if (MethodEditor.PublishGroup(StartTime, EndTime))
					return string.Format(ViewTree.PublishGroup(12016), start.ToString(culture.DateTimeFormat.ShortDatePattern), start.ToString(culture.DateTimeFormat.ShortTimePattern));

				// This test gets only the date parts, so time of day cannot affect it. When it
				// passes, the start date, start time and end time are shown, with no separate end
				// date.
				if (MethodEditor.PublishGroup(StartTime.Date, EndTime.Date))
					return string.Format(ViewTree.PublishGroup(12031), start.ToString(culture.DateTimeFormat.ShortDatePattern), start.ToString(culture.DateTimeFormat.ShortTimePattern), end.ToString(culture.DateTimeFormat.ShortTimePattern));

				// Otherwise all four parts appear: start date, start time, end date and end time.
				return string.Format(ViewTree.PublishGroup(12058), start.ToString(culture.DateTimeFormat.ShortDatePattern), start.ToString(culture.DateTimeFormat.ShortTimePattern), end.ToString(culture.DateTimeFormat.ShortDatePattern), end.ToString(culture.DateTimeFormat.ShortTimePattern));
			}
		}
	}	
}
