/*
 * Hands each lifecycle step of an alert action to a named entry in a script run by an IconHelper
 * engine, which is built with RootContext as an exposed type. Before every run, the same eight
 * values are bound under looked-up names: the name, the collector, the host, the alert, the ping
 * server, the alert system, a template-rendering function and the action itself. Start, stop and
 * perform each run their own entry with their own arguments and pass any exception to
 * TriggerContextException. The test entry lets exceptions through and returns the script's result
 * as text.
 */
using CoreLib;
using Jint;
using System;
using System.Dynamic;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class ScriptedAlertAction : AlertAction
    {
        public ScriptedAlertAction()
        {
            // The engine is created once here and reused by every lifecycle call and test.
            Engine = new IconHelper(null, new Type[] { typeof(RootContext) }, false);
        }

        /// <summary>
        /// A free-form settings object whose members come from the configuration, not from fixed
        /// properties.
        /// </summary>
        [Setting()]
        public ExpandoObject Settings { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IconHelper Engine { get; private set; }

        public override string TypeID => RootContext.Lookup(96600);
        public override string TypeName => RootContext.Lookup(96631);

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            try
            {
                Engine.Add(RootContext.Lookup(96662), Name);
                Engine.Add(RootContext.Lookup(96683), Collector);
                Engine.Add(RootContext.Lookup(96702), Host);
                Engine.Add(RootContext.Lookup(96711), Alert);
                Engine.Add(RootContext.Lookup(96722), PingServer);
                Engine.Add(RootContext.Lookup(96743), AlertSystem);
                // The bound function calls RenderTemplate with no data source, so a script can
                // render a template string.
                Engine.Add(RootContext.Lookup(96766), new Func<string, string>((template) => { return RenderTemplate(template, null, null, false); }));
                Engine.Add(RootContext.Lookup(96793), this);
                // The perform entry receives the state, the change flag and the trace event args.
                var jsr = Engine.RunScript(RootContext.Lookup(96806), new object[] { state, didChange, traceEventArgs });
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }

        public override string PerformTestAlert()
        {
            Engine.Add(RootContext.Lookup(96662), Name);
            Engine.Add(RootContext.Lookup(96683), Collector);
            Engine.Add(RootContext.Lookup(96702), Host);
            Engine.Add(RootContext.Lookup(96711), Alert);
            Engine.Add(RootContext.Lookup(96722), PingServer);
            Engine.Add(RootContext.Lookup(96743), AlertSystem);
            Engine.Add(RootContext.Lookup(96766), new Func<string, string>((template) => { return RenderTemplate(template, null, null, false); }));
            Engine.Add(RootContext.Lookup(96793), this);
            // The test entry receives the alert, the collector and the host. Exceptions are not
            // caught here, and the result's string form is returned.
            var jsr = Engine.RunScript(RootContext.Lookup(96833), new Object[] { Alert, Collector, Host });

            return jsr.ToString();
        }

        protected override void PerformStart()
        {
            try
            {
                Engine.Add(RootContext.Lookup(96662), Name);
                Engine.Add(RootContext.Lookup(96683), Collector);
                Engine.Add(RootContext.Lookup(96702), Host);
                Engine.Add(RootContext.Lookup(96711), Alert);
                Engine.Add(RootContext.Lookup(96722), PingServer);
                Engine.Add(RootContext.Lookup(96743), AlertSystem);
                Engine.Add(RootContext.Lookup(96766), new Func<string, string>((template) => { return RenderTemplate(template, null, null, false); }));
                Engine.Add(RootContext.Lookup(96793), this);
                // The start entry runs with no arguments after the same eight values are bound
                // again.
                var jsr = Engine.RunScript(RootContext.Lookup(96852), new Object[] { });
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }

        protected override void PerformStop()
        {
            try
            {
                Engine.Add(RootContext.Lookup(96662), Name);
                Engine.Add(RootContext.Lookup(96683), Collector);
                Engine.Add(RootContext.Lookup(96702), Host);
                Engine.Add(RootContext.Lookup(96711), Alert);
                Engine.Add(RootContext.Lookup(96722), PingServer);
                Engine.Add(RootContext.Lookup(96743), AlertSystem);
                Engine.Add(RootContext.Lookup(96766), new Func<string, string>((template) => { return RenderTemplate(template, null, null, false); }));
                Engine.Add(RootContext.Lookup(96793), this);
                // The stop entry also runs with no arguments, and its failures go to
                // TriggerContextException like those of start.
                var jsr = Engine.RunScript(RootContext.Lookup(96877), new Object[] { });
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }
    }
}
