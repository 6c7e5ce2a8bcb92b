/*
 * Connects one host's trace samples to alert logic. An Alert owns one AlertCondition and a list of
 * AlertActions, and each of them holds a back-reference to the Alert. Start starts the
 * non-client-side actions and the condition, flags the host on the collector and subscribes to the
 * host's TraceHop event; Stop undoes those steps. Each hop feeds its latency and date to the
 * condition, compares the condition state before and after, and runs every action whose
 * ConditionStateTrigger matches. Alerts, conditions and actions turn back into config objects
 * through their GetConfig methods.
 */
using CoreLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Seldevel.Model;
using Seldevel.Utils;

namespace Seldevel.Alerts
{
    [MetaUI.MetaSettingOption(MetaUI.MemberInclusion.OptOut)]
    public class Alert
    {
        /// <summary>
        /// Null after the parameterless constructor; the other two constructors assign it.
        /// </summary>
        protected internal IAlertSystem alertSystem;
        
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Leaves Actions, Condition, Host and Collector null, and Start, Stop and GetConfig
        /// dereference them, so they must be assigned before those calls.
        /// </summary>
        public Alert() {

        }
        
        /// <summary>
        /// Starts with an empty action list; Condition, Host and Collector stay null.
        /// </summary>
        public Alert(AlertSystem _alertSystem)
        {
            Actions = new List<AlertAction>();
            alertSystem = _alertSystem;
        }

        /// <summary>
        /// Builds a wired alert from its config. The condition and every action get their Alert
        /// property pointed at this instance so they can refer back to it.
        /// </summary>
        public Alert(AlertSystem _alertSystem, AlertConfig alertConfig, Seldevel.Controller.ICollector collector, IHost host,
            AlertCondition condition, List<AlertAction> actions)
        {
            alertSystem = _alertSystem;
            this.AlertID = alertConfig.ID;
            this.Name = alertConfig.Name;
            this.Collector = collector;
            this.Host = host;
            this.Condition = condition;
            Condition.Alert = this;
            this.Actions = actions;
            foreach (var action in actions)
            {
                action.Alert = this;
            }
        }

        public int AlertID { get; set; }

        private AlertCondition _alertCondition;
        /// <summary>
        /// Setting a non-null condition also points its Alert back at this alert; assigning null
        /// only clears the field.
        /// </summary>
        public AlertCondition Condition
        {
            get { return _alertCondition; }
            set
            {
                _alertCondition = value;
                if (value != null)
                    value.Alert = this;
            }
        }

        /// <summary>
        /// The trace handler walks this list in order, so for one sample the actions run in list
        /// order.
        /// </summary>
        public List<AlertAction> Actions { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IHost Host { get; private set; }

        [MetaUI.MetaSettingIgnore]
        public Seldevel.Controller.ICollector Collector { get; private set; }

        /// <summary>
        /// This event occurs if a client-side action fires
        /// </summary>
        public event Action<Alert, AlertAction, AlertCondition, DatabaseTree, bool, ITraceEventArgs> ClientAlertActionFired;

        /// <summary>
        /// This event can occur for any action fired (client-side or not)
        /// </summary>
        public event Action<Alert, AlertAction, AlertCondition, DatabaseTree, bool, ITraceEventArgs> AlertActionFired;
        
        /// <summary>
        /// This event occurs whenever there is an alert event log action
        /// </summary>
        public event Action<Alert, AlertAction, string> AlertLogEventAction;

        [MetaUI.MetaSettingIgnore]
        public bool Started { get; private set; }

        /// <summary>
        /// Returns the first action whose ConfigID matches, or null when none does.
        /// </summary>
        public AlertAction GetActionByID(int actionID)
        {
            return this.Actions.FirstOrDefault(a => (a.ConfigID == actionID));
        }

        /// <summary>
        /// Linear scan that returns the position of the first match, or -1 when no action has that
        /// ConfigID.
        /// </summary>
        public int GetActionIndexByID(int actionID)
        {
            for (int i = 0; i < this.Actions.Count; i++)
            {
                if (this.Actions[i].ConfigID == actionID)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Handler attached to TraceHop in Start. It casts the generic event args to StoreLoader
        /// and forwards them to the typed overload.
        /// </summary>
        private void HostEvents_TraceHop(Model.ITraceEventArgs args)
        {
            HostEvents_TraceHop((StoreLoader)args);
        }

        private void HostEvents_TraceHop(StoreLoader traceEventArgs)
        {
            try
            {

                // The state is captured before the sample so the transition can be detected once
                // NewSample has had a chance to update CurrentConditionState.
                var prevState = Condition.CurrentConditionState;

                this.Condition.NewSample(traceEventArgs.Latency, traceEventArgs.TraceDate);
                var state = Condition.CurrentConditionState;

                // changed is what separates the Start/End triggers, which fire once per
                // transition, from the EachTime triggers, which fire on every sample that lands in
                // a state.
                var changed = (state != prevState);

                // No action runs while the previous state still equals the default DatabaseTree
                // value. A sample that arrives in that situation only establishes a state and
                // fires nothing.
                if (prevState != default(DatabaseTree))
                {
                    // Example: prevState rootNode and state nextAddress give changed true. That
                    // runs EachTimeAlertConditionsPass, WhenAlertConditionsEnd and
                    // AlwaysNotifyAction actions, and skips the Fail and Start triggers. A second
                    // nextAddress sample then runs only the Pass and Always actions.
                    foreach (var action in this.Actions)
                    {
                        var performAction = false;
                        if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsFail && state == DatabaseTree.rootNode)
                        {
                            performAction = true;
                        }
                        else if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsPass && state == DatabaseTree.nextAddress)
                        {
                            performAction = true;
                        }
                        else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsStart && changed && state == DatabaseTree.rootNode)
                        {
                            performAction = true;
                        }
                        else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsEnd && changed && state == DatabaseTree.nextAddress)
                        {
                            performAction = true;
                        }
                        else if (action.StateTrigger == ConditionStateTrigger.AlwaysNotifyAction)
                        {
                            performAction = true;
                        }

                        if (performAction)
                        {
                            // On the server, client-side actions only get StubPerformAction and
                            // are passed to listeners through ClientAlertActionFired. Server
                            // actions do their real work in PerformAction.
                            if (action.ClientSide)
                            {
                                action.StubPerformAction(state, changed, traceEventArgs);
                                // Raised only if a handler is subscribed.
                                ClientAlertActionFired?.Invoke(this, action, Condition, state, changed, traceEventArgs);
                            }
                            else
                            {
                                action.PerformAction(state, changed, traceEventArgs);
                            }
                            // Raised for both kinds of action, after the action has run.
                            AlertActionFired?.Invoke(this, action, Condition, state, changed, traceEventArgs);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is swallowed only when Host and Collector both exist and
                // GenerateException returns true. In every other case the bare throw rethrows the
                // original exception with its stack trace intact.
                if (this.Host != null)
                {
                    if (this.Collector != null)
                    {
                        if(this.Collector.GenerateException($"Unable to publish AlertEvent for {this.Name}, with host {this.Host.FullDisplayName}: {e.Message}"))
                            return;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Lets actions hand log messages to whoever subscribed to AlertLogEventAction; nothing
        /// happens when there is no subscriber.
        /// </summary>
        public void WriteToAlertEventLog(AlertAction action, string message)
        {
            AlertLogEventAction?.Invoke(this, action, message);
        }

        /// <summary>
        /// Order is the non-client actions, then the condition, then the host flag, then the
        /// TraceHop subscription, so the handler is attached only after the condition and actions
        /// are started. A second call without Stop throws.
        /// </summary>
        public void Start()
        {
            if (Started)
                throw new Exception("Alert: already started");
            
            Started = true;

            foreach (var action in Actions)
            {
                if (action.ClientSide)
                {
                    //Client side actions have no persistent setup or structure on the server
                    continue;
                }
                action.Start();
            }

            Condition.Start();
            Collector.SetHostHasAlert(Host.HostID, true);
            
            // The result is cast to CoreLib.PathStack and kept in a field so that Stop detaches
            // the handler from the same object it was attached to.
            hostEvents = (CoreLib.PathStack)Collector.GetHostEvents(Host.HostID);
            hostEvents.TraceHop += HostEvents_TraceHop;
        }

        /// <summary>
        /// holds the host events whose trace hops this alert is subscribed to
        /// </summary>
        private CoreLib.PathStack hostEvents;

        /// <summary>
        /// Mirrors Start: the host flag is cleared before the condition stops, and the TraceHop
        /// handler is removed last. Calling it on an alert that is not started throws.
        /// </summary>
        public void Stop()
        {
            if (!Started)
                throw new Exception("Alert: already stopped");
            
            Started = false;
            foreach (var action in Actions)
            {
                if (action.ClientSide)
                {
                    continue;
                }
                action.Stop();
            }

            Collector.SetHostHasAlert(Host.HostID, false);
            Condition.Stop();
            
            hostEvents.TraceHop -= HostEvents_TraceHop;
        }

        /// <summary>
        /// Holds only references: the condition and the actions appear by ConfigID, in the current
        /// order of Actions. Their own settings come from GetComponentConfigBundle.
        /// </summary>
        public AlertConfig GetConfig()
        {
            var config = new AlertConfig()
            {
                ID = AlertID,
                Name = Name ?? string.Empty,
                ConditionID = Condition.ConfigID
            };
            config.ActionIDs.AddRange(Actions.Select(a => a.ConfigID));
            return config;
        }

        /// <summary>
        /// Packs the alert's own config together with the full configs of its condition and every
        /// action, so one object carries the alert and all its parts.
        /// </summary>
        public AlertComponentConfigBundle GetComponentConfigBundle() =>
            new AlertComponentConfigBundle
            {
                AlertConfig = GetConfig(),
                ConditionConfig = Condition.GetConfig(),
                ActionConfigs = Actions.Select(a => a.GetConfig()).ToList()
            };
    }

    /// <summary>
    /// Typed enumeration of when an action fires relative to the condition state. The values 1 to 5
    /// are fixed by the static fields below.
    /// </summary>
    public class ConditionStateTrigger : Enumeration
    {
        private ConditionStateTrigger(int value, string displayName)
            : base(value, displayName)
        {

        }

        public static readonly ConditionStateTrigger WhenAlertConditionsStart = new ConditionStateTrigger(1, "When Alert Conditions Start");
        public static readonly ConditionStateTrigger WhenAlertConditionsEnd = new ConditionStateTrigger(2, "When Alert Conditions End");
        public static readonly ConditionStateTrigger EachTimeAlertConditionsFail = new ConditionStateTrigger(3, "Each Time Alert Conditions Fail");
        public static readonly ConditionStateTrigger EachTimeAlertConditionsPass = new ConditionStateTrigger(4, "Each Time Alert Conditions Pass");
        public static readonly ConditionStateTrigger AlwaysNotifyAction = new ConditionStateTrigger(5, "Always Perform Action");

        public static ConditionStateTrigger GetFromValue(int value)
        {
            return FromValueOrFirst<ConditionStateTrigger>(value);
        }

        /// <summary>
        /// Returns every trigger except AlwaysNotifyAction, in the order GetAll yields them.
        /// </summary>
        public static ConditionStateTrigger[] Triggers()
        {
            //the always notify action is not offered as a config option
            return GetAll<ConditionStateTrigger>().Where(c => c != AlwaysNotifyAction).ToArray();
        }
    }

    /// <summary>
    /// Base for the work an alert does when its condition reaches a matching state. Subclasses
    /// supply PerformStart, PerformStop, PerformAction and PerformTestAlert, and may override
    /// LoadFromConfig. The base tracks Started, the trigger and the bindings set by Init.
    /// </summary>
    public abstract class AlertAction : Seldevel.Settings.SettingsBase
    {
        public abstract string TypeID { get; }
        public abstract string TypeName { get; }
        
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// New actions default to firing once each time the condition state changes to rootNode.
        /// </summary>
        public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.WhenAlertConditionsStart;

        protected AlertAction()
        {
        }

        public abstract string PerformTestAlert();

        /// <summary>
        /// if a client-side action, the alert will not start or stop it
        /// </summary>
        public virtual bool ClientSide
        {
            get;
            protected set;
        } = false;

        public int ConfigID { get; set; }
        public string ActionType { get; set; }
        public Seldevel.Controller.ICollector Collector { get; set; }
        public IHost Host { get; set; }

        [MetaUI.MetaSettingIgnore]
        public Alert Alert { get; set; }

        [MetaUI.MetaSettingIgnore]
        public Seldevel.Controller.IPingServer PingServer { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IAlertSystem AlertSystem { get; set; }

        [MetaUI.MetaSettingIgnore]
        public Seldevel.Licensing.ILicenseService LicenseService { get; set; }


        /// <summary>
        /// Subclasses report errors from their own context through TriggerContextException, which
        /// does nothing when there are no subscribers.
        /// </summary>
        public event Action<Exception> ContextException;

        protected void TriggerContextException(Exception ex)
        {
            ContextException?.Invoke(ex);
        }

        /// <summary>
        /// a string containing details of the last perform action
        /// </summary>
        public string LastPerformResultDescription
        {
            get;
            protected set;
        }

        protected abstract void PerformStart();

        protected abstract void PerformStop();

        public abstract void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs);

        public bool Started { get; private set; }
        
        /// <summary>
        /// Prefers the configured Name. Without a Name, an unbound action shows the raw ActionType,
        /// while a bound one asks AlertSystem for a display name, so AlertSystem must be set
        /// whenever Alert is.
        /// </summary>
        public override string ToString()
        {
            if (Alert == null)
            {
                return !string.IsNullOrEmpty(Name) ? Name : ActionType;
            }

            //First attempt to get the "pretty" name
            return !string.IsNullOrEmpty(Name) ? Name : AlertSystem.GetAlertActionName(ActionType);
        }

        /// <summary>
        /// Copies the shared config fields and bindings first and calls LoadFromConfig last. A
        /// subclass override can therefore rely on Name, ActionType, StateTrigger, Collector and
        /// Host already being set.
        /// </summary>
        public void Init(Seldevel.Controller.IPingServer pingServer, Seldevel.Licensing.ILicenseService licenseService, IAlertSystem alertSystem, Alert alert,
            AlertActionConfig config, Seldevel.Controller.ICollector collector, IHost host)
        {
            PingServer = pingServer;
            LicenseService = licenseService;
            AlertSystem = alertSystem;
            ConfigID = config.ID;
            Name = config.Name;
            ActionType = config.ActionType;
            StateTrigger = config.StateTrigger;
            Alert = alert;
            Collector = collector;
            Host = host;

            LoadFromConfig(config);
        }

        /// <summary>
        /// Overwrites the Alert, Collector and Host bindings before running PerformTestAlert, so a
        /// test does not need a started alert. The new bindings stay in place afterwards.
        /// </summary>
        public virtual string TestAlert(Alert alert, Seldevel.Controller.ICollector collector, IHost host)
        {
            Alert = alert;
            Collector = collector;
            Host = host;
            return PerformTestAlert();
        }

        protected virtual void LoadFromConfig(AlertActionConfig config)
        {
        }

        /// <summary>
        /// Started flips before PerformStart runs; a second Start without a Stop throws rather than
        /// starting twice.
        /// </summary>
        public void Start()
        {
            if (Started)
                throw new Exception("Alert action: already started");

            Started = true;
            PerformStart();
        }

        public void Stop()
        {
            if (!Started)
                throw new Exception(
                    "Alert action: already stopped");

            Started = false;
            PerformStop();
        }

        /// <summary>
        /// Subclass settings travel as the JObject from SerializeAsJObject; a null Name is stored
        /// as an empty string.
        /// </summary>
        public virtual AlertActionConfig GetConfig()
        {
            var jobject = SerializeAsJObject();
            return new AlertActionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ActionType = ActionType,
                ConfigData = jobject,
                StateTrigger = StateTrigger
            };
        }

        /// <summary>
        /// Default does nothing; Alert calls this for client-side actions in place of
        /// PerformAction.
        /// </summary>
        public virtual void StubPerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {

        }

        /// <summary>
        /// used for actions that attach files - generates a filename based on attachment type, target host, and current time
        /// </summary>
        protected static string GetAttachmentFilename(Controller.ICollector collector, string attachmentType)
        {
            // Any attachment type other than the four checked below yields an empty string.
            String toReturn = "";
            if(attachmentType.PathEquals(Library.ALERT_ATTACHMENT_TRACEROUTEREPORT)) 
            {
                // The traceroute report name leaves out the attachment type; the other three types
                // are prefixed with it.
                toReturn = $"{collector.TargetHost.PreferredName} - {DateTime.Now.ToString("yyyy-MM-dd hh-mm")}".PublishGroup(".png", false);
            }
            else if(attachmentType.PathEquals(Library.ALERT_ATTACHMENT_TRACEROUTE) ||
                attachmentType.PathEquals(Library.ALERT_ATTACHMENT_PING) ||
                attachmentType.PathEquals(Library.ALERT_ATTACHMENT_WEBCHECK))
            {
                toReturn = $"{attachmentType} - {collector.TargetHost.PreferredName} - {(DateTime.Now.ToString("yyyy-MM-dd hh-mm"))}".PublishGroup(".png", false);
            }
            return toReturn;
        }

        /// <summary>
        /// AlertName falls back to an empty string when the action is not bound to an alert.
        /// </summary>
        protected AlertTemplateDataSource CreateDefaultTemplateDataSource()
        {
            return new AlertTemplateDataSource
            {
                AlertAction = this,
                AlertName = Alert?.Name ?? string.Empty,
                Collector = Collector,
                Host = Host
            };
        }

        /// <summary>
        /// Renders an (email) template with the given data source receiving full host information.
        /// NOTE - formatCompiler must not be shared among any other threads, as its RemoveNewLines setting is modified.
        /// </summary>
        public string RenderTemplate(string template, AlertTemplateDataSource dataSource = null,
            Mustache.FormatCompiler formatCompiler = null, bool RemoveNewlines = false)
        {
            // A new compiler is created on each call when none is passed, and the template is
            // compiled again on every call either way.
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();
            formatCompiler = formatCompiler ?? new Mustache.FormatCompiler();
            formatCompiler.RemoveNewLines = RemoveNewlines;
            var generator = formatCompiler.Compile(template);
            return generator.Render(dataSource);
        }

        /// <summary>
        /// Renders a template for use as a file path; each substituted value is quoted with '-'.
        /// </summary>
        public string RenderTemplateFilePath(string template, AlertTemplateDataSource dataSource = null,
            Mustache.FormatCompiler formatCompiler = null)
        {
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();
            // Unlike RenderTemplate, this leaves RemoveNewLines as the passed compiler already has
            // it.
            formatCompiler = formatCompiler ?? new Mustache.FormatCompiler();
            var generator = formatCompiler.Compile(template);
            // The handler rewrites each key's substitute through QuoteDrive('-') before it is
            // written into the output.
            generator.KeyFound += (s, e) =>
            {
                e.Substitute = e.Substitute.ToString().QuoteDrive('-');
            };
            return generator.Render(dataSource);
        }
    }

    /// <summary>
    /// Base for the test an alert applies to each sample. Subclasses evaluate samples in NewSample
    /// and have to update CurrentConditionState there, because Alert compares that state before and
    /// after each call to decide which actions run.
    /// </summary>
    public abstract class AlertCondition : Seldevel.Settings.SettingsBase
    {
        public abstract string TypeID { get; }
        public abstract string TypeName { get; }

        public string Name { get; set; } = string.Empty;
        public string ConditionType { get; set; } = string.Empty;
        protected string Data;

        protected AlertCondition()
        {
        }

        public int ConfigID { get; set; }

        [MetaUI.MetaSettingIgnore]
        public Alert Alert { get; set; }

        protected abstract void PerformStart();

        protected abstract void PerformStop();

        public Controller.ICollector Collector { get; private set; }

        public IHost Host { get; private set; }

        public bool Started { get; private set; }

        [MetaUI.MetaSettingIgnore]
        public DatabaseTree CurrentConditionState { get; set; }

        /// <summary>
        /// Same order as AlertAction.Init: the shared fields and bindings first, then the
        /// subclass's LoadFromConfig.
        /// </summary>
        public void Init(Alert alert, AlertConditionConfig config, Controller.ICollector collector, IHost host)
        {
            ConfigID = config.ID;
            Name = config.Name;
            ConditionType = config.ConditionType;
            Alert = alert;
            Collector = collector;
            Host = host;

            LoadFromConfig(config);
        }

        protected virtual void LoadFromConfig(AlertConditionConfig config)
        {
        }

        /// <summary>
        /// Requires Alert to be set, either by Init or by assigning the condition to an Alert, and
        /// throws on a second Start.
        /// </summary>
        public void Start()
        {
            if (Started)
                throw new Exception($"Alert condition: already started");

            if (Alert == null)
                throw new Exception("Invalid condition state.");

            Started = true;
            PerformStart();
        }

        public void Stop()
        {
            if (!Started)
                throw new Exception("Alert condition: already stopped");

            Started = false;
            PerformStop();
        }

        /// <summary>
        /// Subclass settings are serialized into ConfigData; a null Name becomes an empty string.
        /// </summary>
        public virtual AlertConditionConfig GetConfig()
        {
            var jobject = SerializeAsJObject();
            return new AlertConditionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ConditionType = ConditionType,
                ConfigData = jobject
            };
        }

        /// <summary>
        /// Alert calls this on each trace hop with the latency and the trace date. The base ignores
        /// the sample and leaves CurrentConditionState unchanged.
        /// </summary>
        public virtual void NewSample(float sample, DateTime timestamp)
        {

        }
    }

    /// <summary>
    /// Exception type with the usual empty, message and inner-exception constructors.
    /// </summary>
    public class AlertException : Exception
    {
        public AlertException()
        {
        }

        public AlertException(string message)
            : base(message)
        {
        }

        public AlertException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
