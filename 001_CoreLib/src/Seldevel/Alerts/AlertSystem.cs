/*
 * Keeps alert configurations, their host bindings and the alerts now running in step with a
 * storage plugin and with the collectors the ping server creates. Every read or change of the
 * shared configs and running list goes through ReadConfigsLocked or ModifyConfigsLocked, which
 * hold one ReaderWriterLockSlim while the callback runs. When the ping server raises FormatImage,
 * the collector's events are hooked, and each new host that matches a session/host binding or an
 * IP mask binding gets an Alert built from the registered condition and action factories and
 * started. Edited configs go through UpsertAlertComponentConfigBundle, which stores them and
 * restarts matching running alerts. The binding add and remove methods write to storage first,
 * then to memory, then start or stop alerts. Fired actions become log entries in storage, or
 * events raised for clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Utils;
using System.Net.Mail;
using System.Net;
using System.Net.Http;
using Seldevel.Controller;
using Seldevel.Model;
using System.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Dynamic;
using MetaUI;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.Licensing;
using System.Threading;
using CoreLib;

namespace Seldevel.Alerts {
	public class AlertSystem : RemotableService, IAlertSystem {
		/// <summary>
		/// Raised with a ClientAlertActionFiredArgs when a running alert fires a client-side
		/// action; the args say whether the condition passed and whether it changed.
		/// </summary>
		public event ViewAttribute ClientAlertActionFired;

		/// <summary>
		/// Raised when TestAlert is given a client-side action; the args carry no condition state.
		/// </summary>
		public event PluginToken ClientAlertActionTested;

		public int GetAlertConfigCount() {
			return ReadConfigsLocked(config => config.AlertConfigs.Count);
		}

		/// <summary>
		/// The callback runs while the write lock is held. The lock uses the default no-recursion
		/// policy, so calling ReadConfigsLocked or ModifyConfigsLocked from inside the callback
		/// throws LockRecursionException. Storage calls are therefore made outside these callbacks.
		/// </summary>
		public void ModifyConfigsLocked(Action<AlertConfigCollections> modifyFunc) {
			locker.EnterWriteLock();
			try {
				modifyFunc(__configCollections);
			} finally {
				locker.ExitWriteLock();
			}
		}

		/// <summary>
		/// Same as the public overload, but also hands the running-alert list to the callback so
		/// both can change under one write lock.
		/// </summary>
		private void ModifyConfigsLocked(Action<AlertConfigCollections, List<Alert>> modifyFunc) {
			locker.EnterWriteLock();
			try {
				modifyFunc(__configCollections, __runningAlerts);
			} finally {
				locker.ExitWriteLock();
			}
		}

		/// <summary>
		/// Callers end their queries with ToList inside the callback. A lazy query returned from
		/// here would run only after the read lock was released.
		/// </summary>
		private T ReadConfigsLocked<T>(Func<AlertConfigCollections, List<Alert>, T> readFunc = null) {
			locker.EnterReadLock();
			try {
				return readFunc(__configCollections, __runningAlerts);
			} finally {
				locker.ExitReadLock();
			}
		}

		private T ReadConfigsLocked<T>(Func<AlertConfigCollections, T> readFunc) {
			locker.EnterReadLock();
			try {
				return readFunc(__configCollections);
			} finally {
				locker.ExitReadLock();
			}
		}

		/// <summary>
		/// Failures while creating, testing or running alerts are reported here instead of being
		/// thrown to the collector that triggered them.
		/// </summary>
		public event Action<Exception> ContextException;

		public QueueResolver PingServer { get { return _pingServer; } }
		public ILicenseService LicenseService { get; private set; }
		public PluginType ConfigStorage { get { return _storage; } }
		public Dictionary<string, AlertActionType> AlertActions { get { return _alertActionFactories; } }
		public Dictionary<string, AlertConditionType> AlertConditions { get { return _alertConditionFactories; } }
		/// <summary>
		/// Takes the first registered condition key; this throws InvalidOperationException when no
		/// condition type is registered.
		/// </summary>
		public string DefaultAlertConditionType { get { return AlertConditions.First().Key; } }
		/// <summary>
		/// Read fresh from the server settings on every access, so no copy is kept here.
		/// </summary>
		public EmailSettings EmailSettings { get { return QueueResolver.SettingStorage.GetServerSettings().EmailSettings; } }
		public ConditionStateTrigger[] ConditionStateTriggers { get { return ConditionStateTrigger.Triggers(); } }

		private AlertConfigCollections __configCollections;
		/// <summary>
		/// One entry per alert started for a particular collector session and host; the same alert
		/// ID can appear once for each host. Guarded by locker.
		/// </summary>
		private List<Alert> __runningAlerts = new List<Alert>();
		private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
		private QueueResolver _pingServer;
		private PluginType _storage;
		private Dictionary<string, AlertActionType> _alertActionFactories = new Dictionary<string, AlertActionType>();
		private Dictionary<string, AlertConditionType> _alertConditionFactories = new Dictionary<string, AlertConditionType>();
		/// <summary>
		/// True only while FinishAlert runs; CreateAlertFromConfig then starts new conditions in
		/// the nextAddress state.
		/// </summary>
		private bool _addingNewAlertFlag;

		public AlertSystem(PluginType storage, QueueResolver pingServer, ILicenseService licenseService, IServerTransport transport) : base(transport, ViewTree.PublishGroup(93775), true) {
			LicenseService = licenseService;
			_storage = storage;
			// Loads the saved configs from storage. An empty collection is used when there is no
			// storage or it returns null.
			__configCollections = _storage?.ClearMenuItem() ?? new AlertConfigCollections();
			_pingServer = pingServer;
			// Hooks each collector the ping server creates, so host and status events reach this
			// class.
			pingServer.FormatImage += PingServer_CollectorCreated;
		}

		public void RegisterConditionFactory<T>(string typeID, string Name) where T : AlertCondition, new() {
			AlertConditionType t = new AlertConditionType();
			t.ID = typeID;
			t.Name = Name;
			t.Constructor = () => new T();
			// Dictionary.Add throws ArgumentException if typeID is already registered. Each call
			// of the constructor lambda yields a fresh condition instance.
			_alertConditionFactories.Add(typeID, t);
		}

		/// <summary>
		/// Writes the meta settings into the EmailSettings object and then saves whatever
		/// GetServerSettings returns. The change persists only when both calls hand back the same
		/// settings object.
		/// </summary>
		public void SaveEmailSettings(MetaSettings emailMetaSettings) {
			emailMetaSettings.Save(EmailSettings);
			QueueResolver.SettingStorage.SaveServerSettings(QueueResolver.SettingStorage.GetServerSettings());
		}

		/// <summary>
		/// Fills a throwaway EmailSettings so the stored settings stay unchanged. It returns null
		/// on success, or the failure message.
		/// </summary>
		public string TestEmailSettings(MetaSettings emailMetaSettings, string testRecipient) {
			EmailSettings tempEmailSettings = new EmailSettings();
			emailMetaSettings.Save(tempEmailSettings);
			try {
				// Blocks on the send. Wait wraps failures in AggregateException, so the loop below
				// walks to the innermost exception to return a readable message.
				Task.Run(async () => {
					await SmtpUtil.SendEmail(tempEmailSettings, testRecipient, Info_en.Alert_SendTestEmail_SubjectMessage, Info_en.Alert_SendTestEmail_BodyMessage, null);
				}).Wait();
			} catch (Exception ex) {
				while (ex.InnerException != null) ex = ex.InnerException;
				return ex.Message;
			}
			return null;
		}

		private void PingServer_CollectorCreated(BitmapProvider collector) {
			collector.StatusChanged += Collector_StatusChanged;
			collector.IncreasePlugin += Collector_HostCreated;
		}

		/// <summary>
		/// Alerts are started for a new host only when QuoteDrive accepts its address and the
		/// current license is not in free mode.
		/// </summary>
		private void Collector_HostCreated(BitmapProvider collector, ViewScope host) {
			if (host.IPAddress.QuoteDrive()) {
				if (!LicenseService.GetCurrent().IsFreeMode()) {
					EnsureRunningAlertsForHost(collector, host);
				}
			}
		}

		/// <summary>
		/// Under one read lock, collects the IDs of alerts not yet running for this collector
		/// session and host. These come from session/host bindings for exactly this pair, and from
		/// mask bindings whose mask contains the host's address. Mask bindings count only when the
		/// collector has no FindAssistant or the host is that FindAssistant. Example: a session
		/// binding for alert 3 and a matching mask for alert 4, with alert 3 already running on
		/// this host, give the list [4].
		/// </summary>
		private void EnsureRunningAlertsForHost(BitmapProvider collector, ViewScope host) {
			foreach (int alertID in ReadConfigsLocked((c, alerts) => {
				var hostBindings = c.SessionHostAlertBindings.Where(binding => !alerts.Any(alert => alert.AlertID == binding.AlertID && alert.Collector.SessionID == collector.SessionID && alert.Host.HostID == host.HostID)).Where(binding => binding.SessionID == collector.SessionID && binding.HostID == host.HostID).Select(binding => binding.AlertID).ToList();
				var maskBindings = collector.FindAssistant == null || host.HostID == collector.FindAssistant.HostID ?
					c.HostMaskAlertBindings.Where(binding => !alerts.Any(alert => (alert.AlertID == binding.AlertID) && (alert.Collector.SessionID == collector.SessionID) && (alert.Host.HostID == host.HostID))).Where(binding => binding.IPMask.IsIPInMask(host.IPAddress)).Select(binding => binding.AlertID).ToList() :
					new List<int>();
				return hostBindings.Concat(maskBindings).ToList();
			})) {
				// Each alert is created on its own, so one failing config does not stop the rest.
				// The failure goes to ContextException with the alert's name in quotes. The name
				// is empty when the config is gone.
				try {
					var alert = CreateAlertFromConfig(alertID, collector, host, true);
				} catch (Exception ex) {
					var alertName = ReadConfigsLocked((c, alerts) => c.AlertConfigs.FirstOrDefault(ac => ac.ID == alertID)?.Name);
					var alertException = new AlertException("\"" + alertName + "\": " + ex.Message, ex);
					ContextException?.Invoke(alertException);
				}
			}
		}

		/// <summary>
		/// Returns the object as is when it is already a T. Otherwise it round-trips it through
		/// JSON with ExpandoObjectConverter, so a dynamic object from a client maps onto T's
		/// properties by name.
		/// </summary>
		private T ConvertExpando<T>(object expando) {
			if (expando.GetType() == typeof(T)) {
				return (T)expando;
			}
			var converter = new ExpandoObjectConverter();
			var serverAlertTargetJson = JsonConvert.SerializeObject(expando, new JsonConverter[] { converter });
			return JsonConvert.DeserializeObject<T>(serverAlertTargetJson, new ExpandoObjectConverter());
		}

		/// <summary>
		/// Client-side actions are not run here. The test event is raised and "" is returned.
		/// Server-side actions run against the collector and host found by session and host ID. Any
		/// exception goes to ContextException and also yields an empty string.
		/// </summary>
		public string TestAlert(AlertAction alertAction, Alert alert, object testTargetRaw) {
			string alertTestResult;
			try {
				AlertTarget testTarget = ConvertExpando<AlertTarget>(testTargetRaw);
				int hostID = testTarget.HostID;
				if (alertAction.ClientSide) {
					ClientAlertActionFiredArgs args = new ClientAlertActionFiredArgs {
						AlertID = alert.AlertID,
						AlertName = alert.Name,
						HostID = hostID,
						SessionID = testTarget.SessionID,
						AlertActionID = alertAction.ConfigID,
						AlertActionType = alertAction.ActionType,
						SerializedAlertAction = alertAction.Serialize()
					};
					ClientAlertActionTested?.Invoke(args);
					alertTestResult = "";
				} else {
					BitmapProvider collector = PingServer.ViewLine(testTarget.SessionID);
					IHost host = collector.GetHost(hostID);
					alertTestResult = alertAction.TestAlert(alert, collector, host);
				}
			} catch (Exception ex) {
				ContextException?.Invoke(ex);
				alertTestResult = string.Empty;
			}
			return alertTestResult;
		}

		public void TriggerContextException(Exception ex) {
			ContextException(ex);
		}

		/// <summary>
		/// Finds the factory by config.ActionType and builds a new instance. It fills the
		/// instance's fields from the config's ConfigData JSON, calls Init with this system's
		/// services, and forwards the action's ContextException. An unknown type throws
		/// AlertException.
		/// </summary>
		public AlertAction ConstructAlertAction(Alert alert, AlertActionConfig config, BitmapProvider collector, ViewScope host) {
			AlertActionType actionType;
			if (_alertActionFactories.TryGetValue(config.ActionType, out actionType)) {
				var alertAction = actionType.Constructor();
				SettingsBase.DeserializeInto(config.ConfigData.ToString(), alertAction);
				alertAction.Init(PingServer, LicenseService, this, alert, config, collector, host);
				alertAction.ContextException += ex => ContextException(ex);
				return alertAction;
			} else {
				throw new AlertException("Alert action type \"" + config.ActionType + "\" could not be found");
			}
		}

		/// <summary>
		/// Same lookup and fill as for actions, but the condition's exceptions are not forwarded.
		/// </summary>
		public AlertCondition ConstructAlertCondition(Alert alert, AlertConditionConfig config, BitmapProvider collector, ViewScope host) {
			AlertConditionType conditionType;
			if (_alertConditionFactories.TryGetValue(config.ConditionType, out conditionType)) {
				var alertCondition = conditionType.Constructor();
				SettingsBase.DeserializeInto(config.ConfigData.ToString(), alertCondition);
				alertCondition.Init(alert, config, collector, host);
				return alertCondition;
			} else {
				throw new AlertException("Alert condition type \"" + config.ConditionType + "\" could not be found");
			}
		}

		/// <summary>
		/// With start false, the alert is built but neither started nor tracked; GetAlertByID uses
		/// this with no collector or host.
		/// </summary>
		private Alert CreateAlertFromConfig(int alertID, BitmapProvider collector, ViewScope host, bool start) {
			AlertConfig alertConfig = ReadConfigsLocked(config => config.AlertConfigs.SingleOrDefault(c => c.ID == alertID));
			if (alertConfig == null) {
				// For a missing config, the stale session/host binding for this pair and the
				// alert's first mask binding are removed on another task, each from storage before
				// memory. The throw below does not wait for that.
				Task.Run(delegate () {
					var binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == collector.SessionID && b.HostID == host.HostID));
					if (binding != null) {
						_storage.QuoteBookmark(binding.ID.ToString());
						ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
					}
					var mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == alertID));
					if (mask != null) {
						_storage.UncheckPane(mask.ID.ToString());
						ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(mask));
					}
				});
				throw new AlertException("Cannot create alert " + alertID + " for " + host?.FullDisplayName);
			}
			// ToList inside the lambda ends the read lock before the condition is constructed.
			// Single throws when no condition config has the alert's ConditionID.
			AlertCondition condition = ReadConfigsLocked(config => config.ConditionConfigs.Where(c => c.ID == alertConfig.ConditionID).Take(1).ToList()).Select(c => ConstructAlertCondition(null, c, collector, host)).Single();
			// During FinishAlert the new condition starts as nextAddress.
			// Alert_ClientAlertActionFired treats that state as passed.
			if (_addingNewAlertFlag) {
				condition.CurrentConditionState = DatabaseTree.nextAddress;
			}
			// Action order follows ActionsConfigs, not ActionIDs. IDs with no matching config are
			// skipped without error.
			List<AlertAction> actions = ReadConfigsLocked(config => config.ActionsConfigs.Where(c => alertConfig.ActionIDs.Contains(c.ID)).ToList()).Select(a => ConstructAlertAction(null, a, collector, host)).ToList();
			Alert alert = new Alert(this, alertConfig, collector, host, condition, actions);
			try {
				if (start) {
					alert.ClientAlertActionFired += Alert_ClientAlertActionFired;
					alert.AlertActionFired += Alert_AlertActionFired;
					alert.AlertLogEventAction += Alert_LogEventAction;
					// The alert is added to the running list only after Start returns. An alert
					// whose start throws is never tracked.
					alert.Start();
					ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Add(alert));
				}
				return alert;
			} catch (Exception ex) {
				// A start failure is handed to the collector through GenerateEditor when collector
				// and host are known. If that returns true, the untracked alert is returned
				// instead of the exception being rethrown.
				if ((host != null) && (collector != null)) {
					if (collector.GenerateEditor(string.Concat(Info_en.General_AlertNameHostNameOutputAlertActionFor, alert.Name, Info_en.General_For, host.FullDisplayName, ViewTree.PublishGroup(217), ex.Message))) {
						return alert;
					}
				}
				throw;
			}
		}

		/// <summary>
		/// A log message from an action is always recorded as a change. A rootNode condition state
		/// gives FailChanged; any other state gives PassChanged.
		/// </summary>
		private void Alert_LogEventAction(Alert alert, AlertAction action, string message) {
			ConditionTriggeredState currentState;
			if (alert.Condition.CurrentConditionState == DatabaseTree.rootNode) {
				currentState = ConditionTriggeredState.FailChanged;
			} else {
				currentState = ConditionTriggeredState.PassChanged;
			}
			var logEntry = new AlertLogEntry {
				AlertID = alert.AlertID,
				AlertActionID = action.ConfigID,
				AlertActionType = action.ActionType,
				AlertConditionID = alert.Condition.ConfigID,
				SessionID = alert.Collector.SessionID,
				HostID = alert.Host.HostID,
				Timestamp = DateTime.UtcNow,
				ConditionState = currentState,
				ActionDesc = message
			};
			_storage.SearchBookmark(logEntry, 1000);
		}

		/// <summary>
		/// Maps state and change to one of four log states. Example: state rootNode with
		/// conditionDidChange false gives FailUnchanged; any other state with a change gives
		/// PassChanged. The description is the action's last perform result.
		/// </summary>
		private void Alert_AlertActionFired(Alert alert, AlertAction action, AlertCondition condition, DatabaseTree state, bool conditionDidChange, ITraceEventArgs traceEventArgs) {
			ConditionTriggeredState currentState;
			if (state == DatabaseTree.rootNode) {
				currentState = conditionDidChange ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.FailUnchanged;
			} else {
				currentState = conditionDidChange ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.PassUnchanged;
			}
			var alertLogType = new AlertLogEntry {
				AlertID = alert.AlertID,
				AlertActionID = action.ConfigID,
				AlertActionType = action.ActionType,
				AlertConditionID = condition.ConfigID,
				SessionID = alert.Collector.SessionID,
				HostID = alert.Host.HostID,
				Timestamp = DateTime.UtcNow,
				ConditionState = currentState,
				ActionDesc = action.LastPerformResultDescription
			};
			_storage.SearchBookmark(alertLogType, 1000);
		}

		/// <summary>
		/// ConditionStatePassed is true only for nextAddress; any other state is sent as not
		/// passed.
		/// </summary>
		private void Alert_ClientAlertActionFired(Alert alert, AlertAction action, AlertCondition condition, DatabaseTree state, bool conditionChanged, ITraceEventArgs traceEventArgs) {
			ClientAlertActionFiredArgs args = new ClientAlertActionFiredArgs {
				AlertID = alert.AlertID,
				AlertName = alert.Name,
				HostID = alert.Host.HostID,
				SessionID = alert.Collector.SessionID,
				AlertActionID = action.ConfigID,
				AlertActionType = action.ActionType,
				SerializedAlertAction = action.Serialize(),
				ConditionStatePassed = state == DatabaseTree.nextAddress,
				ConditionStateChanged = conditionChanged,
				TraceEventArgs = traceEventArgs
			};
			ClientAlertActionFired?.Invoke(args);
		}

		/// <summary>
		/// On Closed, the collector is looked up by ID and both handlers are removed. If the lookup
		/// returns null, nothing is unhooked.
		/// </summary>
		private void Collector_StatusChanged(ICollectorStatusEventArgs status) {
			if (status.NewStatus == CollectorStatus.Closed) {
				var collector = _pingServer.EnableReference(status.CollectorID);
				if (collector != null) {
					collector.StatusChanged -= Collector_StatusChanged;
					collector.IncreasePlugin -= Collector_HostCreated;
				}
			}
		}

		/// <summary>
		/// Persists the bundle, then updates the in-memory configs. It then stops, untracks and
		/// recreates each running alert with this ID on the same collector and host, so the new
		/// settings take effect. The running alerts are copied first, so the list can change inside
		/// ForEach.
		/// </summary>
		private void UpsertAlertComponentConfigBundle(AlertComponentConfigBundle configBundle) {
			_storage.PublishGroup(configBundle);
			ModifyConfigsLocked(c => c.UpsertComponentConfigBundle(configBundle));
			ReadConfigsLocked((config, runningAlerts) =>
				runningAlerts.Where(a => a.AlertID == configBundle.AlertConfig.ID).ToList()
			).ForEach(a => {
				a.Stop();
				ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Remove(a));
				Alert restartedAlert = CreateAlertFromConfig(a.AlertID, (BitmapProvider)a.Collector, (ViewScope)a.Host, true);
			});
		}

		/// <summary>
		/// Throws ArgumentException for an empty type or one with no registered factory. The new
		/// condition is not initialized here.
		/// </summary>
		public void SetCondition(Alert alert, string conditionType) {
			if (string.IsNullOrEmpty(conditionType)) {
				string message = ViewTree.PublishGroup(93414);
				throw new ArgumentException(message);
			}
			if (!_alertConditionFactories.TryGetValue(conditionType, out var factory)) {
				throw new ArgumentException(ViewTree.PublishGroup(93503) + conditionType + ViewTree.PublishGroup(749));
			}
			alert.Condition = factory.Constructor.Invoke();
		}

		/// <summary>
		/// Builds an unsaved alert with one condition and one action. Nothing is stored or started
		/// until FinishAlert. An unknown action type throws, listing the registered types.
		/// </summary>
		public Alert CreateNewAlert(string actionType, string conditionType) {
			Alert alert = new Alert(this);
			SetCondition(alert, conditionType);
			if (_alertActionFactories.TryGetValue(actionType, out var factory)) {
				var action = factory.Constructor();
				action.Alert = alert;
				action.ContextException += ex => ContextException(ex);
				alert.Actions.Add(action);
			} else {
				string availableActions = string.Join(ViewTree.PublishGroup(304), _alertActionFactories.Keys);
				throw new ArgumentException(Info_en.General_CouldNotFind + actionType + Info_en.General_Registered + availableActions);
			}
			alert.alertSystem = this;
			return alert;
		}

		public BitmapProvider GetCollectorBySessionID(string sessionID) {
			return _pingServer.FindPartition(sessionID);
		}

		/// <summary>
		/// Bindings are copied once before the loop. For each target not already bound to this
		/// alert, the binding is saved to storage, then to memory, and the alert is started if the
		/// collector currently has that host.
		/// </summary>
		public void AddHostsToAlert(int alertID, object rawTargets) {
			IEnumerable<AlertTarget> serverAlertTargets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
			var hostBindingsCopy = ReadConfigsLocked(c => c.SessionHostAlertBindings.ToList());
			// serverAlertTargets is lazy, so each conversion happens here as the loop runs.
			foreach (var x in serverAlertTargets.Where(x => !hostBindingsCopy.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID && y.AlertID == alertID))) {
				SessionHostAlertBinding binding = new SessionHostAlertBinding {
					AlertID = alertID,
					SessionID = x.SessionID,
					HostID = x.HostID
				};
				_storage.NavigateControl(binding);
				ModifyConfigsLocked(c => {
					c.SessionHostAlertBindings.Add(binding);
				});
				var collector = _pingServer.FindPartition(x.SessionID);
				IHost host = collector?.GetHost(x.HostID);
				if (host != null) {
					EnsureRunningAlertsForHost(collector, (ViewScope)host);
				}
			}
		}
		/// <summary>
		/// Does nothing when the binding already exists. Otherwise it stores the binding and starts
		/// the alert if the host is known now.
		/// </summary>
		public void AddHostToAlert(int alertID, string sessionID, int hostID) {
			SessionHostAlertBinding binding = ReadConfigsLocked(c =>
				c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID));
			if (binding == null) {
				binding = new SessionHostAlertBinding {
					AlertID = alertID,
					SessionID = sessionID,
					HostID = hostID
				};
				_storage.NavigateControl(binding);
				ModifyConfigsLocked(c => c.SessionHostAlertBindings.Add(binding));
				var collector = _pingServer.FindPartition(sessionID);
				if (collector != null) {
					IHost host = collector.GetHost(hostID);
					if (host != null) {
						EnsureRunningAlertsForHost(collector, (ViewScope)host);
					}
				}
			}
		}
		/// <summary>
		/// Binds the alert to every host whose address is in the mask, on the running collectors
		/// now and on the hosts they find later; gives the mask as it was read.
		/// </summary>
		public string AddMaskToAlert(int alertID, int maskID, string mask) {
			HostMaskAlertBinding binding = new HostMaskAlertBinding {
				ID = maskID,
				AlertID = alertID,
				IPMask = EmulatorConverterSymbolDictionary.FromString(mask)
			};
			_storage.QuoteDrive(binding);
			ModifyConfigsLocked(c => c.HostMaskAlertBindings.Add(binding));
			// Covers hosts that already exist. EnsureRunningAlertsForHost skips alerts already
			// running on a host, so hosts covered before are not started twice.
			foreach (var collector in _pingServer.GetRunningCollectorsIDs().Select(_pingServer.EnableReference).Where(c => c != null))
				foreach (var host in collector.Hosts.GetHostsCopy())
					EnsureRunningAlertsForHost(collector, host);
			return binding.IPMask.ToString();
		}
		/// <summary>
		/// Removes every binding of this alert for any of the targets, from storage then memory. It
		/// stops the running copies on the host object that GetHostByID returns for the binding.
		/// When the session is gone, the binding is still removed but no alert is stopped.
		/// </summary>
		public void RemoveHostsFromAlert(int alertID, object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
			foreach (SessionHostAlertBinding binding in ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => alertID == x.AlertID && targets.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID)).ToList())) {
				_storage.QuoteBookmark(binding.ID.ToString());
				ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
				var host = GetHostByID(binding.SessionID, binding.HostID);
				if (host != null) {
					foreach (var alert in ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => (a.Host == host) && a.AlertID == alertID).ToList())) {
						alert.Stop();
						ModifyConfigsLocked((a, runningAlerts) => runningAlerts.Remove(alert));
					}
				}
			}
		}
		/// <summary>
		/// Single-target form of RemoveHostsFromAlert; does nothing when no such binding exists.
		/// </summary>
		public void RemoveHostFromAlert(int alertID, string sessionID, int hostID) {
			SessionHostAlertBinding binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID));
			if (binding != null) {
				_storage.QuoteBookmark(binding.ID.ToString());
				ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
				var host = GetHostByID(binding.SessionID, binding.HostID);
				if (host != null) {
					foreach (var alert in ReadConfigsLocked((config, runningAlerts) => runningAlerts.Where(a => (a.Host == host) && a.AlertID == alertID).ToList())) {
						alert.Stop();
						ModifyConfigsLocked((a, runningAlerts) => runningAlerts.Remove(alert));
					}
				}
			}
		}

		/// <summary>
		/// Saves the bundle, which also restarts any running copies. It copies the config's ID from
		/// the bundle back to the alert, then binds the targets. rawTargets may be null or empty.
		/// </summary>
		public void FinishAlert(Alert alert, object rawTargets) {
			_addingNewAlertFlag = true;
			AlertComponentConfigBundle configBundle = alert.GetComponentConfigBundle();
			UpsertAlertComponentConfigBundle(configBundle);
			alert.AlertID = configBundle.AlertConfig.ID;
			if (rawTargets != null) {
				if (((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o)).Any()) {
					AddHostsToAlert(configBundle.AlertConfig.ID, rawTargets);
				}
			}

			_addingNewAlertFlag = false;
		}

		public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles) {
			foreach (var configBundle in configBundles) {
				UpsertAlertComponentConfigBundle(configBundle);
			}
		}

		/// <summary>
		/// Returns null when no collector matches the session or it has no such host.
		/// </summary>
		public IHost GetHostByID(string sessionID, int hostID) {
			var collector = _pingServer.FindPartition(sessionID);
			return collector?.GetHost(hostID);
		}

		public AlertActionConfig GetActionConfigByID(int configID) {
			AlertActionConfig actionConfig = ReadConfigsLocked(config => config.ActionsConfigs.FirstOrDefault(c => c.ID == configID));
			return actionConfig;
		}

		/// <summary>
		/// Builds a fresh, unstarted alert with no collector or host. It throws AlertException when
		/// the config does not exist.
		/// </summary>
		public Alert GetAlertByID(int id) {
			Alert fullAlert = CreateAlertFromConfig(id, null, null, false);
			return fullAlert;
		}

		/// <summary>
		/// For each alert config that uses the action, it removes the action from that alert's
		/// running copies and from the config's ActionIDs, then saves the config. Only after that
		/// is the action config removed from memory and storage.
		/// </summary>
		public void DeleteAction(int actionID) {
			foreach (AlertConfig config in ReadConfigsLocked(c =>
				(from alert
					 in c.AlertConfigs
				 where alert.ActionIDs.Contains(actionID)
				 select alert).ToList())) {
				foreach (Alert alert in ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => a.AlertID == config.ID).ToList())) {
					alert.Actions.RemoveAll(a => a.ConfigID == actionID);
				}
				bool removed = config.ActionIDs.Remove(actionID);
				_storage.AllocateFile(config);
			}
			ModifyConfigsLocked(c => {
				c.ActionsConfigs.RemoveAll(a => a.ID == actionID);
			});
			_storage.CloseComponent(actionID.ToString());
		}
		/// <summary>
		/// Stops and untracks running copies, then removes the config from memory and storage. The
		/// alert's first mask binding is removed even when no config was found. Session/host
		/// bindings stay; CreateAlertFromConfig and GetAlertsForTargets clear them later once the
		/// config is missing.
		/// </summary>
		public void DeleteAlertByID(int id) {
			AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == id));
			if (config != null) {
				foreach (Alert alert in ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => a.AlertID == id).ToList())) {
					alert.Stop();
					ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Remove(alert));
				}
				ModifyConfigsLocked(c => {
					bool removed = c.AlertConfigs.Remove(config);
				});
				_storage.UnregisterPlugin(id.ToString());
			}

			HostMaskAlertBinding maskConfig = ReadConfigsLocked(c =>
				c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == id));
			if (maskConfig != null) {
				ModifyConfigsLocked(c => {
					bool removed = c.HostMaskAlertBindings.Remove(maskConfig);
				});
				_storage.UncheckPane(maskConfig.ID.ToString());
			}
		}
		/// <summary>
		/// True only when the session's collector exists, has a FindAssistant, and that host's ID
		/// equals hostID.
		/// </summary>
		public bool IsTargetHost(string sessionID, int hostID) {
			ViewScope targetPane = GetCollectorBySessionID(sessionID)?.FindAssistant;
			if (targetPane == null)
				return false;
			return targetPane.HostID == hostID;
		}

		/// <summary>
		/// Counts, per alert config, how many of the given targets have that alert running.
		/// Example: alert 5 running on two of the targets gives Targets = 2. Running alerts whose
		/// config is gone are unbound through RemoveHostFromAlert, which also stops them.
		/// </summary>
		public IEnumerable<AlertConfigWithTargetInfo> GetAlertsForTargets(object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));

			Dictionary<AlertConfig, AlertConfigWithTargetInfo> alertFoundTargetCounts = new Dictionary<AlertConfig, AlertConfigWithTargetInfo>();
			List<Alert> runningAlerts = ReadConfigsLocked((c, running) => running.ToList());
			foreach (AlertTarget target in targets) {
				List<int> alertsToDestroy = new List<int>();
				IHost targetHost = GetHostByID(target.SessionID, target.HostID);
				foreach (var binding in runningAlerts.Where(x => x.Collector.SessionID == target.SessionID && x.Host.HostID == target.HostID)) {
					AlertConfig alertConfig = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == binding.AlertID));
					if (alertConfig == null) {
						alertsToDestroy.Add(binding.AlertID);
						continue;
					}

					// The dictionary is keyed by the AlertConfig object, so counts merge only when
					// the same config instance is found again.
					if (alertFoundTargetCounts.ContainsKey(alertConfig)) {
						alertFoundTargetCounts[alertConfig].Targets++;
					} else {
						AlertConfigWithTargetInfo config = new AlertConfigWithTargetInfo { Config = alertConfig, Targets = 1 };
						alertFoundTargetCounts.Add(alertConfig, config);
					}
				}
				foreach (int alertID in alertsToDestroy) {
					RemoveHostFromAlert(alertID, target.SessionID, target.HostID);
				}
			}

			return alertFoundTargetCounts.Select(x => x.Value).ToList();
		}

		/// <summary>
		/// Returns every config, not only those with running alerts. Targets counts the given
		/// targets that have a session/host binding for that alert, and all of its mask bindings
		/// are attached.
		/// </summary>
		public IEnumerable<AlertConfigWithTargetInfo> GetAlertConfigsWithTargetInfo(object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));

			List<AlertConfigWithTargetInfo> alertFoundTargetCounts = new List<AlertConfigWithTargetInfo>();
			foreach (AlertConfig alertConfig in ReadConfigsLocked(c => c.AlertConfigs.ToList())) {
				List<SessionHostAlertBinding> bindings = ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.AlertID == alertConfig.ID).ToList());
				List<HostMaskAlertBinding> masks = ReadConfigsLocked(c => c.HostMaskAlertBindings.Where(x => x.AlertID == alertConfig.ID).ToList());
				AlertConfigWithTargetInfo config = new AlertConfigWithTargetInfo {
					Config = alertConfig,
					Targets = targets.Count(x => bindings.Any(y => (y.SessionID == x.SessionID) && (y.HostID == x.HostID)))
				};
				if (masks.Any()) {
					foreach (var mask in masks) {
						config.Masks.Add(mask);
					}
				}
				alertFoundTargetCounts.Add(config);
			}

			return alertFoundTargetCounts;
		}

		/// <summary>
		/// Returns an empty string when the mask ID is unknown.
		/// </summary>
		public string GetMaskFromMaskId(int maskId) {
			HostMaskAlertBinding targetMask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.ID == maskId));

			return targetMask?.IPMask?.ToString() ?? "";
		}
		/// <summary>
		/// Throws KeyNotFoundException when the type ID is not registered.
		/// </summary>
		public string GetAlertActionName(string alertActionTypeID) {
			return AlertActions[alertActionTypeID].Name;
		}
		public IEnumerable<AlertLogEntry> GetAlertLogEntries() {
			return _storage.IncreasePlugin().ToList();
		}

		/// <summary>
		/// Lists only session/host bindings for the session; alerts reached through mask bindings
		/// are not included.
		/// </summary>
		public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID) {
			return ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.SessionID == sessionID).ToList())
				.Select(x => new SessionAlertConfig { AlertID = x.AlertID, HostID = x.HostID })
				.ToList();
		}

		/// <summary>
		/// Returns an already completed task holding the registered condition types.
		/// </summary>
		public Task<IEnumerable<AlertConditionType>> GetRegisteredConditionsAsync() {
			return Task.FromResult(AlertConditions.Values.AsEnumerable());
		}
	}
}
