/*
 * Client-side proxy for the alert system, built on a Remotable base that receives the object name
 * and transport. Each method resolves a member name through GetMemberName from a string looked up
 * by number. It then passes that name and its own arguments to DoRemoteFunction, returning the
 * typed result where there is one. The two events register and remove handlers through
 * SubscribeEvent and UnsubscribeEvent under a fixed key each.
 */
using System;
using System.Collections.Generic;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Settings.Server;

namespace CoreLib
{
	public class DiskManager : Remotable, IAlertSystem
	{
		public DiskManager(string objectName, IClientTransport transport) : base(objectName, transport)
		{
		}

		public event ViewAttribute ClientAlertActionFired
		{
			// Add and remove use the same key, so a removed handler is matched against the same
			// event it was added to.
			add => SubscribeEvent(value, CoreLib.ViewTree.PublishGroup(94645));
			remove => UnsubscribeEvent(value, CoreLib.ViewTree.PublishGroup(94645));
		}

		public event PluginToken ClientAlertActionTested
		{
			add => SubscribeEvent(value, CoreLib.ViewTree.PublishGroup(94690));
			remove => UnsubscribeEvent(value, CoreLib.ViewTree.PublishGroup(94690));
		}

		/// <summary>
		/// Both properties throw InvalidOperationException on read, so callers of this proxy cannot
		/// read email settings or triggers through it.
		/// </summary>
		public EmailSettings EmailSettings => throw new InvalidOperationException();
		public ConditionStateTrigger[] ConditionStateTriggers => throw new InvalidOperationException();

		/// <summary>
		/// Resolved locally from a fixed string, without going through DoRemoteFunction.
		/// </summary>
		public string GetAlertActionName(string alertActionTypeID)
		{
			return CoreLib.ViewTree.PublishGroup(94737);
		}

		public IEnumerable<AlertLogEntry> GetAlertLogEntries()
		{
			return DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName(CoreLib.ViewTree.PublishGroup(94808)));
		}

		public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
		{
			return DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(GetMemberName(CoreLib.ViewTree.PublishGroup(94845)), sessionID);
		}

		public void AddHostToAlert(int alertID, string sessionID, int hostID)
		{
			DoRemoteFunction(GetMemberName(CoreLib.ViewTree.PublishGroup(94902)), alertID, sessionID, hostID);
		}

		public String AddMaskToAlert(int alertID, int maskID, String mask)
		{
			return DoRemoteFunction<String>(GetMemberName(CoreLib.ViewTree.PublishGroup(94931)), alertID, maskID, mask);
		}

		public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
		{
			DoRemoteFunction(GetMemberName(CoreLib.ViewTree.PublishGroup(94960)), configBundles);
		}

		public int GetAlertConfigCount()
		{
			return DoRemoteFunction<int>(GetMemberName(CoreLib.ViewTree.PublishGroup(94993)));
		}
	}
}
