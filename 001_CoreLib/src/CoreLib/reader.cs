/*
 * Turns a template that mixes plain text with delimited script blocks and include directives into
 * JavaScript, runs it on a Jint engine wrapped by IconHelper, and returns the text the script
 * emits. StoreInvoker scans the source one character at a time and passes text chunks and code
 * blocks to a PluginInvoker. The PluginInvoker stores text as indexed literals, accumulates script
 * lines, and records bookmarks that tie script lines to source lines and columns.
 * DriveStream.CloseComponent parses the template, sorts the bookmarks, exposes host functions and
 * values to the engine, and runs the script, which writes output back through QuoteDrive and
 * NavigateControl. Nested renders swap in a fresh PluginInvoker and restore the previous one
 * afterwards, while PluginLoader separately rewrites selected URIs onto another host and path
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace CoreLib
{
    /// <summary>
    /// Holds one render's generated script, its text literals, the output the script emits, and the
    /// bookmarks that map script lines back to template positions; StoreInvoker fills it and
    /// DriveStream.Execute reads it.
    /// </summary>
    public class PluginInvoker {
        /// <summary>
        /// Orders bookmarks by X, then Y, then Type when both Types are non-negative; QuoteBookmark
        /// fills Type from an increasing counter, so equal positions keep insertion order even
        /// though List.Sort is not stable.
        /// </summary>
        public class OutlineType : IComparer<PackageSet> {
            public int Compare(PackageSet x, PackageSet y) {
                if (x.X == y.X) {
                    // If either Type is negative, the Y comparison below returns 0, so the two
                    // entries count as equal.
                    if (x.Y == y.Y && y.Type >= 0 && x.Type >= 0) {
                        return x.Type.CompareTo(y.Type);
                    }

                    return x.Y.CompareTo(y.Y);
                }

                return x.X.CompareTo(y.X);
            }
        }

        /// <summary>
        /// Text emitted by the running script, returned by DisableDatabase.
        /// </summary>
        private StringBuilder output = new StringBuilder();
        /// <summary>
        /// Generated script; after n complete lines AllocateFile returns n, which is the 0-based
        /// index of the next line to be appended.
        /// </summary>
        private StringBuilder script = new StringBuilder();
        /// <summary>
        /// UnregisterPlugin stores chunks here and QuoteDrive emits them by index.
        /// </summary>
        private List<string> literals = new List<string>();
        /// <summary>
        /// Increments on each QuoteBookmark call and becomes that bookmark's Type, recording
        /// insertion order for OutlineType.
        /// </summary>
        private int order;
        public List<PackageSet> ss = new List<PackageSet>();
        public bool st = true;
        /// <summary>
        /// Add and remove retry a compare-exchange until no other thread replaced the handler
        /// between the read and the swap, so concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler<MenuToken> PublishGroup {
            add {
                EventHandler<MenuToken> eventHandler = this.handler;
                while (true) {
                    EventHandler<MenuToken> eventHandler2 = eventHandler;
                    EventHandler<MenuToken> value2 = NodeFactory.PublishGroup(Delegate.Combine(eventHandler2, value));
                    eventHandler = Interlocked.CompareExchange<EventHandler<MenuToken>>(ref this.handler, value2, eventHandler2);
                    if (eventHandler == eventHandler2) {
                        break;
                    }
                }
            }
            remove {
                EventHandler<MenuToken> eventHandler = this.handler;
                while (true) {
                    EventHandler<MenuToken> eventHandler2 = eventHandler;
                    EventHandler<MenuToken> value2 = NodeFactory.PublishGroup(Delegate.Remove(eventHandler2, value));
                    eventHandler = Interlocked.CompareExchange<EventHandler<MenuToken>>(ref this.handler, value2, eventHandler2);
                    if (eventHandler == eventHandler2) {
                        break;
                    }
                }
            }
        }

        private EventHandler<MenuToken> handler;

        /// <summary>
        /// Appends the stored literal and raises the event with the same text; an index outside
        /// literals throws ArgumentOutOfRangeException.
        /// </summary>
        public void QuoteDrive(int index) {
            this.output.Append(literals[index]);
            if (this.handler != null) {
                this.handler(this, new MenuToken {
                    QuackName = literals[index]
                });
            }
        }

        /// <summary>
        /// Same as QuoteDrive, but for text computed while the script runs rather than a stored
        /// literal.
        /// </summary>
        public void NavigateControl(string text) {
            this.output.Append(text);
            if (handler != null) {
                handler.Invoke(this, new MenuToken {
                    QuackName = text
                });
            }
        }

        /// <summary>
        /// Counts newline characters plus one for an unterminated last line: "a\nb" gives 2, "a\n"
        /// gives 1 and an empty script gives 0.
        /// </summary>
        public int AllocateFile() {
            string text = script.ToString();
            return text.Count((char c) => c == '\n') + ((script.Length > 0 && script[script.Length - 1] != '\n') ? 1 : 0);
        }

        /// <summary>
        /// Returns 1-based script line `line` after a replacement is applied; Execute hands it to
        /// the engine as OnLine. The text is split on each character of Environment.NewLine, and
        /// the result is empty unless line is above 0 and below the array length.
        /// </summary>
        public string FindXmlFile(int line) {
            string[] array = script.ToString().Replace(ViewTree.PublishGroup(165), ViewTree.PublishGroup(170)).Split(Environment.NewLine.ToCharArray());
            if (line < array.Length && line > 0) {
                return array[line - 1];
            }

            return "";
        }

        public string DisableDatabase() {
            return output.ToString();
        }

        public string UncheckPane() {
            return script.ToString();
        }

        /// <summary>
        /// Maps the script position (line, column) to the template position (file, sourceLine,
        /// sourceColumn) of the given kind.
        /// </summary>
        public void QuoteBookmark(int line, int column, string file, int sourceLine, int sourceColumn, NodeContext kind) {
            ss.Add(new PackageSet {
                X = line,
                Y = column,
                Width = sourceLine,
                Height = sourceColumn,
                TreeNode = kind,
                Category = file,
                Type = (order++)
            });
        }

        /// <summary>
        /// Whitespace-only text is dropped and produces no script line. Otherwise the chunk goes
        /// into literals, and the appended script line is built from its index, not from the text
        /// itself.
        /// </summary>
        public void UnregisterPlugin(string text) {
            if (!string.IsNullOrWhiteSpace(text)) {
                literals.Add(text);
                int num = literals.Count - 1;
                script.AppendLine(BitmapInfo.PublishGroup(ViewTree.PublishGroup(6225), num, ViewTree.PublishGroup(3678)));
            }
        }

        public void FindAssistant(string code) {
            if (!string.IsNullOrEmpty(code)) {
                // A leading '=' marks an expression: it is removed, the rest is trimmed and
                // wrapped between two fixed strings, so "= x " becomes x placed between them.
                if (code[0] == '=') {
                    code = code.Substring(1).Trim();
                    code = ProcessInfo.PublishGroup(ViewTree.PublishGroup(6248), code, ViewTree.PublishGroup(6261));
                }

                script.Append(code);
                script.Append(Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Runs templates by owning the engine wrapper and the current PluginInvoker, and exposes
    /// nested renders, output and a lookup function to the script.
    /// </summary>
    public class DriveStream {
        public IconHelper colorInstance;
        private PluginInvoker invoker;
        /// <summary>
        /// Set by the engine-options callback, so it holds a value only after IconHelper has
        /// invoked that callback.
        /// </summary>
        public Options sv;
        /// <summary>
        /// The caller's dictionary from CloseComponent; a value read back from the engine is
        /// written into it after the run.
        /// </summary>
        private Dictionary<string, object> globals;
        /// <summary>
        /// Assigned in CloseComponent and used by nested renders to load and register files, so
        /// those need CloseComponent to have run first.
        /// </summary>
        private ComponentOptions options;
        public DriveStream(bool debug = false) {
            invoker = new PluginInvoker();
            // The callback registers StoreToken so that matching host objects are wrapped on this
            // engine, and applies the debug flag to debug mode and debugger statements.
            this.colorInstance = new IconHelper((Options engineOptions) => {
                    this.sv = engineOptions;
                    engineOptions.AddObjectConverter(new StoreToken(this));
                    engineOptions.DebugMode(debug);
                    engineOptions.AllowDebuggerStatement(debug);
                }, new Type[] {
                typeof(ClientService),
                typeof(DeviceOptions),
                typeof(DriveConverter)
            }, debug);
        }

        public PluginInvoker PublishGroup {
            get {
                return invoker;
            }
        }

        public void QuoteDrive(int index) {
            invoker.QuoteDrive(index);
        }

        public void NavigateControl(string text) {
            invoker.NavigateControl(text);
        }

        /// <summary>
        /// Renders another template file inside the current run: a fresh invoker receives its parse
        /// and output, and that output is appended to the previous invoker, raising its event. The
        /// finally block restores the previous invoker even if loading, parsing or running throws.
        /// </summary>
        public void AllocateFile(string fileName) {
            PluginInvoker pluginInvoker = invoker;
            try {
                invoker = new PluginInvoker();
                // Throws when options is still null, as it is before CloseComponent.
                string text = options.IncreasePlugin(fileName);
                StoreInvoker.PublishGroup(fileName, text, invoker, options);
                string target = Execute(invoker);
                pluginInvoker.NavigateControl(target);
            } finally {
                invoker = pluginInvoker;
            }
        }

        /// <summary>
        /// Renders a template given as text, not as a file name, in its own invoker. Its output is
        /// then appended to the previous invoker, which the finally block restores.
        /// </summary>
        public void FindXmlFile(string source) {
            PluginInvoker pluginInvoker = invoker;
            try {
                invoker = new PluginInvoker();
                // The parser gets an empty file name, and options is told about the result under
                // that empty name as well.
                new StoreInvoker(options, "").DisableDatabase(source, invoker);
                options.PublishGroup("", invoker.ss, invoker.UncheckPane());
                string target = Execute(invoker);
                pluginInvoker.NavigateControl(target);
            } finally {
                invoker = pluginInvoker;
            }
        }

        /// <summary>
        /// Runs the script held by target, with the engine's line lookup pointed at that target,
        /// and returns what the script emitted into it.
        /// </summary>
        private string Execute(PluginInvoker target) {
            string code = target.UncheckPane();
            this.colorInstance.EngineName = ViewTree.PublishGroup(6266);
            this.colorInstance.OnLine = target.FindXmlFile;
            this.colorInstance.UseJsFile(code);
            return target.DisableDatabase();
        }

        /// <summary>
        /// Exposed to the script: converts value through OutlineInvoker and copies the resulting
        /// sequence into a new array.
        /// </summary>
        private object[] ToArray(object value) {
            return ToArray(OutlineInvoker.PublishGroup(value));
        }

        private object[] ToArray(IEnumerable<object> values) {
            var list = new List<object>(values);
            return list.ToArray();
        }

        /// <summary>
        /// Fetches one value over HTTP and reads the response as JSON: it takes one property,
        /// converts it, and indexes the result by key. Any failure while fetching or parsing
        /// returns a fixed fallback chosen from key and baseKey instead of throwing.
        /// </summary>
        public string FindAssistant(string name, string format, string baseKey, string key) {
            string text = "";
            string uri;
            // A null key throws here, before the try block is entered.
            if (key.Equals(ViewTree.PublishGroup(6297))) {
                uri = ProcessInfo.PublishGroup(ViewTree.PublishGroup(6306), baseKey, ViewTree.PublishGroup(6403));
            } else {
                uri = ProcessInfo.PublishGroup(ViewTree.PublishGroup(6412), key, ViewTree.PublishGroup(6403));
            }

            // An invalid URI throws here, outside the try block, so it reaches the caller.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;
            try {
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    using (Stream stream = httpWebResponse.GetResponseStream()) {
                        using (var streamReader = new StreamReader(stream)) {
                            text = streamReader.ReadToEnd();
                        }
                    }
                }

                return DiskProvider.PublishGroup(ServerCollection.PublishGroup(JObject.Parse(text)[ViewTree.PublishGroup(6499)])[key]).ToString();
            } catch (Exception) {
                // Fallbacks are checked in order: one key constant, then the baseKey-dependent
                // constant with a matching baseKey, then with any other baseKey, and finally a
                // general default.
                if (key.Equals(ViewTree.PublishGroup(6508))) {
                    return ViewTree.PublishGroup(6519);
                }

                if (key.Equals(ViewTree.PublishGroup(6297))) {
                    if (baseKey.Equals(ViewTree.PublishGroup(6546))) {
                        return ViewTree.PublishGroup(6553);
                    }
                }

                if (key.Equals(ViewTree.PublishGroup(6297))) {
                    if (!baseKey.Equals(ViewTree.PublishGroup(6546))) {
                        return ViewTree.PublishGroup(6869);
                    }
                }

                return ViewTree.PublishGroup(7181);
            }
        }

        /// <summary>
        /// Parses source into the current invoker, sorts its bookmarks, registers host members and
        /// the caller's values, runs the script and returns its output. The invoker is created only
        /// in the constructor, so a second call adds to the script and output left by the first.
        /// </summary>
        public string CloseComponent(string fileName, string source, Dictionary<string, object> values, ComponentOptions componentOptions) {
            // Must be set before the run, because AllocateFile and FindXmlFile, which the script
            // can call, use it.
            options = componentOptions;
            globals = values;
            StoreInvoker.PublishGroup(fileName, source, invoker, componentOptions);
            PublishGroup.ss.Sort(new PluginInvoker.OutlineType());
            this.colorInstance.Add(ViewTree.PublishGroup(7188), new Func<string, string, string, string, string>(FindAssistant));
            // The time is captured once per call, at registration, not at each access from the
            // script.
            this.colorInstance.Add(ViewTree.PublishGroup(7209), DateTime.UtcNow);
            this.colorInstance.Add(ViewTree.PublishGroup(7222), new Action<string>(AllocateFile));
            this.colorInstance.Add(ViewTree.PublishGroup(7243), new Action<string>(FindXmlFile));
            this.colorInstance.Add(ViewTree.PublishGroup(7272), new Action<string>(NavigateControl));
            this.colorInstance.Add(ViewTree.PublishGroup(7283), new Action<int>(QuoteDrive));
            // Starts as an empty string; the script may change it, and its final value is copied
            // into globals after the run.
            this.colorInstance.Add(ViewTree.PublishGroup(7304), string.Empty);
            this.colorInstance.Add(ViewTree.PublishGroup(7321), new Func<object, object[]>(ToArray));
            this.colorInstance.Add(ViewTree.PublishGroup(23), new Action<object>(Console.WriteLine));
            // Caller values are registered after the built-ins, in dictionary enumeration order.
            if (values != null) {
                foreach (KeyValuePair<string, object> current in values) {
                    this.colorInstance.Add(current.Key, current.Value);
                }
            }

            Execute(invoker);
            if (globals != null) {
                globals[ViewTree.PublishGroup(7336)] = this.colorInstance.JintEngine.GetValue(ViewTree.PublishGroup(7304));
            }
            return invoker.DisableDatabase();
        }

        /// <summary>
        /// Jint object converter: values for which FunctionInvoker returns non-null become
        /// ObjectWrapper instances on the owner's engine, and returning false leaves all other
        /// values to Jint's default conversion.
        /// </summary>
        public class StoreToken : IObjectConverter {
            private DriveStream owner;
            public StoreToken(DriveStream owner) {
                this.owner = owner;
            }

            public bool TryConvert(object value, out JsValue result) {
                if (FunctionInvoker.PublishGroup(value) != null) {
                    result = ActionAttribute.PublishGroup(new ObjectWrapper(owner.colorInstance.JintEngine, value));
                    return true;
                }

                result = Undefined.Instance;
                return false;
            }
        }
    }

    /// <summary>
    /// Single-pass template scanner. DisableDatabase does not reset mode, start, line or column,
    /// and each shown caller creates a new instance per source.
    /// </summary>
    public class StoreInvoker {
        private enum ParseMode {
            Text,
            Code,
            Include
        }

        private enum Marker {
            None,
            CodeStart,
            IncludeStart,
            CodeEnd,
            IncludeEnd
        }

        /// <summary>
        /// Replaced by DisableDatabase's target; Include parses included files into it.
        /// </summary>
        private PluginInvoker output = new PluginInvoker();
        private ParseMode mode;
        private string content;
        private string token;
        private Marker marker;
        private ComponentOptions options;
        private string fileName;
        /// <summary>
        /// start is the index where the current chunk begins, position is the current character,
        /// and length is the chunk size so far, position - start + 1.
        /// </summary>
        private int start, position, length;
        private int column;
        private int line;
        public StoreInvoker(ComponentOptions options, string fileName) {
            this.options = options;
            this.fileName = fileName;
        }

        /// <summary>
        /// Parses source into output and then hands the file name, bookmarks and script to options;
        /// Include calls it recursively for nested files.
        /// </summary>
        public static void PublishGroup(string fileName, string source, PluginInvoker output, ComponentOptions options) {
            new StoreInvoker(options, fileName).DisableDatabase(source, output);
            options.PublishGroup(fileName, output.ss, output.UncheckPane());
        }

        /// <summary>
        /// Tests whether the chunk ends with the size-character marker. On a match, token is the
        /// chunk without the marker: with start 0 and a 2-character marker ending at position 5,
        /// length is 6 and token is content.Substring(0, 4).
        /// </summary>
        private bool MatchMarker(string text, int size) {
            // A chunk shorter than the marker cannot end with it, and this check also keeps the
            // comparison from reaching before start.
            if (size > length) {
                return false;
            }

            int num = position - size + 1;
            for (int i = 0; i < size; i++) {
                if (content[i + num] != text[i]) {
                    return false;
                }
            }

            this.token = TakeToken(size);
            return true;
        }

        /// <summary>
        /// Only markers valid in the current mode are tried: a 2-character code start, then a
        /// 19-character include start in text mode, a 2-character end in code mode, and a
        /// 4-character end in include mode.
        /// </summary>
        private void DetectMarker() {
            marker = Marker.None;
            if (mode == ParseMode.Text) {
                if (MatchMarker(ViewTree.PublishGroup(7353), 2)) {
                    marker = Marker.CodeStart;
                    return;
                }

                if (MatchMarker(ViewTree.PublishGroup(7358), 19)) {
                    marker = Marker.IncludeStart;
                    return;
                }
            } else if (mode == ParseMode.Code) {
                if (MatchMarker(ViewTree.PublishGroup(7397), 2)) {
                    marker = Marker.CodeEnd;
                    return;
                }
            } else if (mode == ParseMode.Include && MatchMarker(ViewTree.PublishGroup(7402), 4)) {
                marker = Marker.IncludeEnd;
            }
        }

        /// <summary>
        /// Returns the chunk from start minus its last size characters, so TakeToken(0) returns the
        /// whole chunk.
        /// </summary>
        private string TakeToken(int size) {
            int num = length - size;
            return content.Substring(start, num);
        }

        /// <summary>
        /// The named file's literals, script and bookmarks join the including template's; a file
        /// that cannot be loaded raises FormResolver.
        /// </summary>
        private void Include(string name) {
            string text = options.IncreasePlugin(name);
            if (text == null) {
                throw new FormResolver(BookmarkType.PublishGroup(ViewTree.PublishGroup(7411), name));
            }

            PublishGroup(name, text, this.output, options);
        }

        /// <summary>
        /// After each character, checks whether the chunk ends with a marker. Text before a marker
        /// becomes a literal, code blocks become script, and include names are rendered in place;
        /// each switch adds a bookmark at the next script line.
        /// </summary>
        public void DisableDatabase(string source, PluginInvoker target) {
            this.output = target;
            content = source;
            int num = source.Length;
            target.QuoteBookmark(target.AllocateFile(), 0, fileName, line, column, NodeContext.nextAddress);
            for (int i = 0; i < num; i++) {
                position = i;
                length = position - start + 1;
                DetectMarker();
                if (marker == Marker.CodeStart) {
                    target.UnregisterPlugin(this.token);
                    // column is the 0-based column of the marker's last character, so the code
                    // begins at column + 1.
                    target.QuoteBookmark(target.AllocateFile(), 0, fileName, line, column + 1, NodeContext.colorInstance);
                    // The next chunk starts after the marker, so markers never appear in tokens.
                    start = i + 1;
                    mode = ParseMode.Code;
                } else if (marker == Marker.IncludeStart) {
                    target.UnregisterPlugin(this.token);
                    start = i + 1;
                    mode = ParseMode.Include;
                } else if (marker == Marker.CodeEnd) {
                    target.FindAssistant(this.token);
                    target.QuoteBookmark(target.AllocateFile(), 0, fileName, line, column, NodeContext.nextAddress);
                    start = i + 1;
                    mode = ParseMode.Text;
                } else if (marker == Marker.IncludeEnd) {
                    Include(this.token);
                    target.QuoteBookmark(target.AllocateFile(), 0, fileName, line, column - 1, NodeContext.nextAddress);
                    start = i + 1;
                    mode = ParseMode.Text;
                }

                // Line and column advance only after marker handling, so the bookmarks above use
                // the current character's position.
                if (source[i] == '\n') {
                    line++;
                    column = 0;
                } else {
                    column++;
                }
            }

            // Flushes trailing text, while an unclosed code or include block adds nothing. For an
            // empty source, length is 0 and TakeToken(0) returns an empty string, so nothing is
            // added.
            if (mode == ParseMode.Text && start <= position) {
                string text = TakeToken(0);
                if (!string.IsNullOrEmpty(text)) {
                    if (target.AllocateFile() == 0) {
                        target.QuoteBookmark(target.AllocateFile(), 0, fileName, 0, 0, NodeContext.nextAddress);
                    }

                    target.UnregisterPlugin(text);
                }
            }
        }
    }

    /// <summary>
    /// Rewrites URIs whose host is in th onto a new host with a formatted path prefix, and maps
    /// every other URI to SymbolToken.colorInstance.
    /// </summary>
    public class PluginLoader {
        public string colorInstance;
        public string nextAddress;
        public string rootNode;
        public string nameAvailable;
        /// <summary>
        /// Static, so it is shared by every instance.
        /// </summary>
        public static string queryHandle;
        public List<string> tg = new List<string>();
        public List<string> th = new List<string>();
        public bool ti = true;

        public PluginLoader() {
            rootNode = ViewTree.PublishGroup(7521);
            th.Add(ViewTree.PublishGroup(7528));
            th.Add(ViewTree.PublishGroup(7567));
            th.Add(ViewTree.PublishGroup(7598));
        }

        /// <summary>
        /// The rewrite applies only when ti is true, the scheme starts with a fixed string and the
        /// host is listed in th.
        /// </summary>
        public Uri PublishGroup(Uri uri) {
            Uri result = SymbolToken.colorInstance;
            if (uri.Scheme.StartsWith(ViewTree.PublishGroup(2203)) && ti) {
                if (th.Contains(uri.Host)) {
                    // The prefix is lower-cased after formatting, but the original path and query
                    // are not.
                    string prefix = string.Format(ViewTree.PublishGroup(7470), rootNode, nextAddress, nameAvailable, colorInstance).ToLower();
                    string host = uri.Host;
                    // When queryHandle is set and the host starts with a fixed prefix, the host's
                    // first four characters are replaced by queryHandle and a separator.
                    if (!string.IsNullOrEmpty(queryHandle) && uri.Host.StartsWith(ViewTree.PublishGroup(7505))) {
                        host = ProcessInfo.PublishGroup(queryHandle, ViewTree.PublishGroup(752), uri.Host.Substring(4));
                    }

                    string path = BookmarkType.PublishGroup(prefix, uri.AbsolutePath);
                    if (!string.IsNullOrEmpty(uri.Query)) {
                        path = BookmarkType.PublishGroup(path, uri.Query);
                    }

                    // The path is resolved against a base made of only the scheme and host, so the
                    // result keeps that host.
                    result = new Uri(new Uri(ProcessInfo.PublishGroup(uri.Scheme, ViewTree.PublishGroup(7514), host)), path);
                }
            }

            return result;
        }
    }
}
