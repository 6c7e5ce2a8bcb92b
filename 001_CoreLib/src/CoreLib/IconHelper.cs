using Jint;
using Jint.Native;
using Jint.Parser;
using Jint.Parser.Ast;
using Jint.Runtime;
using Jint.Runtime.Debugger;
using ScriptEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Seldevel.Utils;

namespace CoreLib
{
    /// <summary>
    /// A general-purpose logic host.
    /// </summary>
    public partial class IconHelper
    {
        /// <summary>
        /// The debug script
        /// </summary>
        public static string DebugScript;

        /// <summary>
        /// The is debugging
        /// </summary>
        public static bool IsDebugging = false;

        /// <summary>
        /// Gets or sets a value indicating whether [debug enabled].
        /// </summary>
        /// <value><c>true</c> if [debug enabled]; otherwise, <c>false</c>.</value>
        public bool DebugEnabled
        {
            get
            {
                // Changing this after construction has no effect on the engine; Configure always
                // turns on debug mode.
                return _debugEnabled;
            }
            set
            {
                _debugEnabled = value;
            }
        }

        private bool _debugEnabled;
        private Location _lastLocation;
        private Engine _jintEngine;

        /// <summary>
        /// The parser options
        /// </summary>
        public ParserOptions ParserOptions = new ParserOptions();

        /// <summary>
        /// Gets or sets the allowed assemblies.
        /// </summary>
        /// <value>The allowed assemblies.</value>
        public IEnumerable<Type> AllowedAssemblies
        {
            get
            {
                return _allowedAssemblies;
            }
            set
            {
                _allowedAssemblies = value;
            }
        }

        private IEnumerable<Type> _allowedAssemblies;
        private Action<Options> _onConfigure;

        /// <summary>
        /// Gets or sets the on configure.
        /// </summary>
        /// <value>The on configure.</value>
        public Action<Options> OnConfigure
        {
            get
            {
                return _onConfigure;
            }
            set
            {
                _onConfigure = value;
            }
        }

        private string _engineName = "";

        /// <summary>
        /// Gets or sets the name of the engine.
        /// </summary>
        /// <value>The name of the engine.</value>
        public string EngineName
        {
            get
            {
                return _engineName;
            }
            set
            {
                _engineName = value;
            }
        }

        /// <summary>
        /// The extra parameters
        /// </summary>
        public Dictionary<string, object> ExtraParameters = new Dictionary<string, object>();

        /// <summary>
        /// The injections
        /// </summary>
        public List<string> Injections = new List<string>();

        /// <summary>
        /// Adds a object instance to the host.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="instance">The instance.</param>
        /// <returns>IconHelper.</returns>
        public IconHelper Add(string name, object instance)
        {
            // Recorded here as well so Initialize can reapply every added object after the engine
            // is rebuilt.
            if (ExtraParameters.ContainsKey(name))
            {
                ExtraParameters[name] = instance;
            }
            else
            {
                ExtraParameters.Add(name, instance);
            }

            var engine = JintEngine.SetValue(name, instance);

            return this;
        }

        /// <summary>
        /// Gets the last node.
        /// </summary>
        /// <value>The last node.</value>
        public int LastNode
        {
            get
            {
                // -1 means no statement has run yet.
                if (_lastLocation == null)
                {
                    return -1;
                }
                else
                {
                    return _lastLocation.Start.Line;
                }
            }
        }

        /// <summary>
        /// Gets or sets the javascript engine.
        /// </summary>
        /// <value>The javascript engine.</value>
        public Engine JintEngine
        {
            get
            {
                return _jintEngine;
            }
            private set
            {
                _jintEngine = value;
            }
        }

        private string _script = "";

        /// <summary>
        /// The on line
        /// </summary>
        public Func<int, string> OnLine;

        /// <summary>
        /// Initializes a new instance of <see cref="IconHelper"/> class.
        /// </summary>
        /// <param name="onConfigure">The on configure.</param>
        /// <param name="allowedAssemblies">The allowed assemblies.</param>
        /// <param name="debugEnabled">if set to <c>true</c> [debug enabled].</param>
        /// <exception cref="Exception">Script path not set</exception>
        public IconHelper(Action<Options> onConfigure = null, IEnumerable<Type> allowedAssemblies = null, bool debugEnabled = false)
        {
            // DebugScript must be set before any instance is created, because Initialize exposes
            // it to scripts.
            if (DebugScript == null)
            {
                throw new Exception("Script path not set");
            }

            DebugEnabled = debugEnabled;
            AllowedAssemblies = allowedAssemblies;
            OnConfigure = onConfigure;
            OnLine = (lnNum) =>
            {
                string sLine = "";
                // CRLF is normalised first, but on Windows the split uses both '\r' and '\n', so a
                // lone CR still starts a new line.
                var sc = _script.ToString().Replace("\r\n", "\n").Split(Environment.NewLine.ToCharArray());

                // Line numbers are 1-based; the strict less-than skips the last line, so with 3
                // lines only 1 and 2 return text.
                if (lnNum < sc.Length)
                {
                    if (lnNum > 0)
                    {
                        sLine = sc[lnNum - 1];
                    }
                }

                return sLine;
            };

            Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Replaces the previous engine, so all script state is lost and only registered values
            // survive.
            JintEngine = new Engine((cfg) => Configure(cfg));

            // Runs for every statement, so LastNode follows execution even when no exception is
            // thrown.
            JintEngine.Step += (o, info) => Step(o, info);

            var drop = JintEngine.SetValue(ViewTree.PublishGroup(8), new Action<Object>(DebugFunc));

            var cons = JintEngine.SetValue(ViewTree.PublishGroup(23), new Action<string>(Console.WriteLine));

            var help = JintEngine.SetValue(ViewTree.PublishGroup(30), new JavascriptHelper());

            var ydbg = JintEngine.SetValue(ViewTree.PublishGroup(43), DebugScript);

            var dbug = JintEngine.SetValue(ViewTree.PublishGroup(60), IsDebugging);

            JintEngine.SetValue(ViewTree.PublishGroup(95), new Func<double, string>(TimeSpanParser.SecondsToDisplay));

            var tsts = JintEngine.SetValue(ViewTree.PublishGroup(128), new Func<string, TimeSpan>(TimeSpanParser.TimeSpanFromString));

            // Runs after the built-in names, so an extra parameter with the same name overrides a
            // built-in.
            foreach (var item in ExtraParameters)
            {
                var bah = JintEngine.SetValue(item.Key, item.Value);
            }
        }

        private StepMode Step(object sender, DebugInformation info)
        {
            _lastLocation = info.CurrentStatement.Location;
            // Always keeps stepping into calls, so _lastLocation also tracks statements inside
            // functions.
            return StepMode.Into;
        }

        private void DebugFunc(Object msg)
        {
            // Breaks only when a debugger is attached; otherwise the call does nothing.
            var sureYouWantTo = Debugger.IsAttached;
            if (sureYouWantTo)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Gets the line.
        /// </summary>
        /// <param name="iLine">The i line.</param>
        /// <returns>System.String.</returns>
        public string GetLine(int iLine)
        {
            string sLine = "";
            var sc = _script.ToString().Replace("\r\n", "\n").Split(Environment.NewLine.ToCharArray());

            if (iLine <= sc.Length)
            {
                if (iLine > 0)
                {
                    sLine = sc[iLine - 1];
                }
            }

            return sLine;
        }

        /// <summary>
        /// Always returns true. Any message already stored in ex.Data under the same key is kept,
        /// and the new one is appended after it.
        /// </summary>
        private bool OnException(Exception ex, string lni)
        {
            var sMsg = ex.Message;

            if (ex.InnerException != null)
            {
                if (ex.InnerException != null)
                {
                    // Takes the inner exception's message, since a CLR call from script arrives
                    // wrapped.
                    sMsg = ex.InnerException.Message;
                }
            }

            sMsg = ViewTree.PublishGroup(173) + sMsg + ViewTree.PublishGroup(188) + lni;

            // The engine's last syntax node is preferred; the step location is used only when that
            // is null.
            SyntaxNode lastNode = JintEngine?.GetLastSyntaxNode();
            Location lastLocation = lastNode?.Location ?? _lastLocation;

            if (lastLocation != null)
            {
                sMsg = sMsg + ViewTree.PublishGroup(207) + lastLocation.Start.Line + ViewTree.PublishGroup(214) + lastLocation.Start.Column + ViewTree.PublishGroup(217) + OnLine(lastLocation.Start.Line);
            }

            string newVal = ex.Data[ViewTree.PublishGroup(222)]?.ToString();
            string str = newVal + sMsg + Environment.NewLine;
            sMsg = str;

            ex.Data[ViewTree.PublishGroup(222)] = sMsg;

            return true;
        }

        /// <summary>
        /// Sets the script.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns>IconHelper.</returns>
        public IconHelper SetScript(string script)
        {
            // Only the first script is stored here; later calls go straight to UseScript with
            // _script unchanged.
            if (Injections.Count == 0)
            {
                Injections.Add(script);
                _script = script;
            }

            return UseScript(script);
        }

        /// <summary>
        /// Uses the script.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns>IconHelper.</returns>
        public IconHelper UseScript(string script)
        {
            if (Injections.Count > 0)
            {
                // A script already injected is run alone, not together with the combined text.
                if (Injections.IndexOf(script) >= 0)
                {
                    return UseJsFile(script);
                }
                else
                {
                    Injections.Add(script);
                    _script = _script + ViewTree.PublishGroup(346) + script;
                    // The engine is rebuilt and the whole combined text is run again, so earlier
                    // scripts run once more.
                    Initialize();
                    return UseJsFile(_script);
                }
            }
            else
            {
                _script = script;
                Injections.Add(script);
                return UseJsFile(script);
            }
        }

        /// <summary>
        /// Runs the script in the engine; a failure gets its script location added by OnException
        /// and is rethrown.
        /// </summary>
        public IconHelper UseJsFile(string script)
        {
            try
            {
                JintEngine.Execute(script);
            }
            catch (Exception ex) when (OnException(ex, script))
            {
                throw;
            }
            return this;
        }

        /// <summary>
        /// Calls the script function of the given name with the arguments and returns its result.
        /// </summary>
        public JsValue RunScript(string name, object[] args)
        {
            return JintEngine.Invoke(name, args);
        }

        /// <summary>
        /// Gets the completion value of the engine.
        /// </summary>
        /// <returns>JsValue.</returns>
        public JsValue Execute()
        {
            // Returns only the value left by the last run; nothing is executed here.
            return JintEngine.GetCompletionValue();
        }

        private void Configure(Options cfg)
        {
            _onConfigure?.Invoke(cfg);
            // The assembly holding Math is always allowed, and AllowClr adds to what OnConfigure
            // has already set.
            cfg.AllowClr(typeof(Math).Assembly);

            if (AllowedAssemblies != null)
            {
                // Each type is used only to find its assembly, so every type in that assembly
                // becomes reachable.
                var bah = cfg.AllowClr(AllowedAssemblies.Select(x => x.GetTypeInfo().Assembly).ToArray());
            }

            // Set last, so an OnConfigure callback cannot turn debug mode off, and the Step events
            // need it.
            cfg.DebugMode(true);
        }
    }
}
