/*
 * Hosts a WPF debugger window for Jint scripts on its own STA thread, with one tab per script or
 * resource and a console for evaluating expressions. ClearMenuItem starts that thread and returns
 * the window; callers on other threads then use DisableDatabase to show a script and attach an
 * engine, while the loader and template events feed resource text and output into tabs. The
 * engine's Step callback runs on the script thread and checks breakpoints through the dispatcher.
 * When it must pause, it blocks in doBreak on a TaskCompletionSource that the toolbar buttons
 * complete. The returned command becomes stepMode, which together with stepDepth decides at which
 * later statement the script pauses again. Each small nested class carries the arguments for one
 * piece of work run through Dispatcher.Invoke, because the editors belong to the window's thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxdaRex {
    public partial class DialogStack : Window {
        /// <summary>
        /// Debugger commands, as the toolbar handlers send them: colorInstance resumes, nextAddress
        /// steps over, rootNode steps into, nameAvailable steps out, queryHandle resets (aborts the
        /// script) and versionHeader restarts. stepMode holds the current one.
        /// </summary>
        public enum ProcessAttribute {
            colorInstance = 0,
            nextAddress = 1,
            rootNode = 2,
            nameAvailable = 3,
            queryHandle = 4,
            versionHeader = 5,
        }
        /// <summary>
        /// Signature of enabledChanged: doBreak passes false just before the script thread blocks
        /// and true once it is released.
        /// </summary>
        public delegate void NodeAttribute(bool Enabled);
        /// <summary>
        /// A script position: colorInstance is the line, nextAddress the column and sourceName the
        /// name of the script it was taken from, as FindAssistant fills them in; UnregisterPlugin
        /// reads them.
        /// </summary>
        private class EditorToken {
            public int colorInstance;
            public int nextAddress;
            public string sourceName;
            public CoreLib.PackageSet startPackage;
            public CoreLib.PackageSet endPackage;
        }
        /// <summary>
        /// Carries a template result onto the dispatcher. PublishGroup passes the output tab's text
        /// and the result's QuackName through OptionsDesigner.PublishGroup and stores the outcome
        /// back in that tab, which FindXmlFile finds or creates.
        /// </summary>
        private sealed class DeploymentSet {
            public DialogStack colorInstance;
            public CoreLib.MenuToken resultArgs;
            public DeploymentSet() {
            }
            internal void PublishGroup() {
                ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor tabCommands = colorInstance.FindXmlFile().editor;
                tabCommands.Text = OptionsDesigner.PublishGroup(tabCommands.Text, resultArgs.QuackName);
            }
        }
        /// <summary>
        /// Arguments of DisableDatabase for a script file: fileName as given, nextAddress as
        /// resolved by QuoteDrive, and editor as already found by that path, or null.
        /// </summary>
        private sealed class ConditionSettings {
            public DialogStack colorInstance;
            public Jint.Engine engine;
            public MenuItemManager editor;
            public string fileName;
            public string nextAddress;
            public ConditionSettings() {
            }
            internal void PublishGroup() {
                // Show comes before JSEngine is assigned because the JSEngine setter only keeps an
                // engine while the window is visible; in the other order the engine would be
                // dropped and the script would run without pausing.
                colorInstance.Show();
                colorInstance.Loader = PaneInvokerSymbolDictionary.colorInstance;
                colorInstance.CurrentTemplateResult = TextFileConverterSymbolDictionary.colorInstance;
                colorInstance.JSEngine = engine;
                // With breaking enabled, step-into mode pauses on the very first statement;
                // otherwise resume mode runs on and pauses only where a breakpoint indicator
                // covers the statement.
                if (colorInstance.cbBreakEnabled.IsChecked.Value) {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.rootNode;
                } else {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.colorInstance;
                }
                // A file without an open tab gets a new, selected one whose path is the resolved
                // file and whose name is the one the script runs under, so QuoteBookmark finds it
                // by the window's current script name.
                if (editor == null) {
                    editor = colorInstance.SearchBookmark(true);
                    editor.ParentTab.HeaderText(fileName);
                    editor.color = nextAddress;
                    editor.nextAddress = fileName;
                    // The file is only read when the tab is created; an existing tab keeps its
                    // current text, including unsaved edits.
                    editor.editor.Text = System.IO.File.ReadAllText(nextAddress);
                    editor.SyntaxType = SelectionEditor.rootNode;
                }
            }
        }
        /// <summary>
        /// Arguments of DisableDatabase for a loader-driven run, where scripts arrive through the
        /// loader's events instead of as a single file.
        /// </summary>
        private sealed class SolutionLoader {
            public DialogStack colorInstance;
            public CoreLib.ComponentOptions loader;
            public CoreLib.PluginInvoker templateResult;
            public Jint.Engine engine;
            public SolutionLoader() {
            }
            internal void PublishGroup() {
                colorInstance.Show();
                colorInstance.Loader = loader;
                colorInstance.CurrentTemplateResult = templateResult;
                colorInstance.JSEngine = engine;
                // A new template result starts with an empty output tab; FindXmlFile creates that
                // tab if it is not there yet.
                if (templateResult != null) {
                    colorInstance.FindXmlFile().editor.Text = "";
                }
                if (colorInstance.cbBreakEnabled.IsChecked.Value) {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.rootNode;
                }
                else {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.colorInstance;
                }
            }
        }
        /// <summary>
        /// Arguments of DisableDatabase for source held in memory: name identifies the script and
        /// nextAddress holds its text.
        /// </summary>
        private sealed class AssistantSettings {
            public DialogStack colorInstance;
            public string name;
            public string nextAddress;
            public Jint.Engine engine;
            public AssistantSettings() {
            }
            internal void PublishGroup() {
                // The window's current script name is set first, so breakpoint checks and
                // CloseComponent look for this editor.
                colorInstance.nextAddress = name;
                MenuItemManager editor = colorInstance.UncheckPane(name);
                // A new tab for in-memory source is read-only and has no file behind it; an
                // existing tab keeps its settings and only gets the new text below.
                if (editor == null) {
                    editor = colorInstance.SearchBookmark(false);
                    editor.ParentTab.HeaderText(name);
                    ((ActiproSoftware.Text.ITextDocument)editor.editor.Document).IsReadOnly = true;
                    editor.color = name;
                    editor.nextAddress = name;
                    editor.SyntaxType = SelectionEditor.rootNode;
                }
                editor.editor.Text = nextAddress;
                colorInstance.Show();
                colorInstance.Loader = PaneInvokerSymbolDictionary.colorInstance;
                colorInstance.JSEngine = engine;
                if (colorInstance.cbBreakEnabled.IsChecked.Value) {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.rootNode;
                }
                else {
                    colorInstance.stepMode = DialogStack.ProcessAttribute.colorInstance;
                }
            }
        }
        /// <summary>
        /// Arguments of Loader_BeforeResourceExpansion: colorInstance is the shared read-only tab
        /// keyed by a fixed name, nextAddress the tab of the resource's file; either is null when
        /// not open yet.
        /// </summary>
        private sealed class EmulatorAttribute {
            public MenuItemManager colorInstance;
            public DialogStack owner;
            public MenuItemManager nextAddress;
            public CoreLib.BuilderQueue args;
            public string fullPath;
            public EmulatorAttribute() {
            }
            internal void PublishGroup() {
                if (colorInstance == null) {
                    colorInstance = owner.SearchBookmark(false);
                    ((ActiproSoftware.Text.ITextDocument)colorInstance.editor.Document).IsReadOnly = true;
                    colorInstance.ParentTab.HeaderText(MemoryConverter.PublishGroup(59983));
                    colorInstance.color = "";
                    colorInstance.nextAddress = MemoryConverter.PublishGroup(41968);
                }
                if (nextAddress == null) {
                    nextAddress = owner.SearchBookmark(true);
                    // The header joins the folder that loader.CloseComponent gives for the
                    // resource with the resource's file name.
                    nextAddress.ParentTab.HeaderText(System.IO.Path.Combine(owner.loader.CloseComponent(args.QuackName), System.IO.Path.GetFileName(args.QuackName)));
                    nextAddress.color = fullPath;
                    nextAddress.nextAddress = args.QuackName;
                }
                // Each text is written only when it differs from what the tab already shows, so an
                // unchanged resource leaves its editor untouched.
                string source = owner.loader.IncreasePlugin(args.QuackName);
                if (PcitureTable.PublishGroup(nextAddress.editor.Text, source)) {
                    nextAddress.editor.Text = source;
                }
                if (PcitureTable.PublishGroup(colorInstance.editor.Text, args.QuackClass)) {
                    colorInstance.editor.Text = args.QuackClass;
                }
            }
        }
        private sealed partial class PackageFactory {
            public MenuItemManager colorInstance;
            public CoreLib.SelectionTree args;
            public PackageFactory() {
            }
            /// <summary>
            /// The editor of the resource shows the content the loader got, when it differs.
            /// </summary>
            internal void PublishGroup() {
                // The loaded bytes are decoded as UTF-8, the same encoding LoadResourcePassthrough
                // uses when it hands editor text to the loader.
                string text = System.Text.Encoding.UTF8.GetString(args.VariantKeyValue);
                if (PcitureTable.PublishGroup(colorInstance.editor.Text, text)) {
                    colorInstance.editor.Text = text;
                }
            }
        }
        /// <summary>
        /// Runs on the dispatcher for _jsEngine_Step: turns the start and end of the current
        /// statement into positions and sets hitBreakpoint when UnregisterPlugin finds a breakpoint
        /// in that span.
        /// </summary>
        private sealed class ComponentInvoker {
            public DialogStack colorInstance;
            public Jint.Runtime.Debugger.DebugInformation info;
            public bool hitBreakpoint;
            public ComponentInvoker() {
            }
            internal void PublishGroup() {
                DialogStack.EditorToken start = colorInstance.FindAssistant(((Jint.Parser.Ast.SyntaxNode)info.CurrentStatement).Location.Start.Line, ((Jint.Parser.Ast.SyntaxNode)info.CurrentStatement).Location.Start.Column);
                DialogStack.EditorToken end = colorInstance.FindAssistant(((Jint.Parser.Ast.SyntaxNode)info.CurrentStatement).Location.End.Line, ((Jint.Parser.Ast.SyntaxNode)info.CurrentStatement).Location.End.Column);
                if (colorInstance.UnregisterPlugin(start, end)) {
                    hitBreakpoint = true;
                }
            }
        }
        /// <summary>
        /// PublishGroup enters the paused state and marks the statement; QuoteDrive leaves it.
        /// doBreak calls them on the dispatcher before and after it waits.
        /// </summary>
        private sealed class ToolbarEditor {
            public DialogStack colorInstance;
            public Jint.Runtime.Debugger.DebugInformation info;
            public ToolbarEditor() {
            }
            internal void PublishGroup() {
                // InDebugger clears the old marker first, then CloseComponent selects the script's
                // tab and marks the new statement.
                colorInstance.InDebugger = true;
                colorInstance.CloseComponent(info);
            }
            internal void QuoteDrive() {
                colorInstance.InDebugger = false;
            }
        }
        /// <summary>
        /// Thread body started by ClearMenuItem; colorInstance holds the created window, or keeps
        /// its initial value if construction fails.
        /// </summary>
        private sealed class ConnectionTable {
            public DialogStack colorInstance;
            public System.Threading.ManualResetEventSlim created;
            public CoreLib.DomainInvoker errorHandler;
            public ConnectionTable() {
            }
            internal void PublishGroup() {
                try {
                    colorInstance = new DialogStack();
                    // created is set before Dispatcher.Run, which blocks this thread until the
                    // dispatcher shuts down, so ClearMenuItem can return the window while its
                    // message loop keeps running here.
                    created.Set();
                    System.Windows.Threading.Dispatcher.Run();
                }
                catch (Exception ex) {
                    // Setting created on failure too keeps ClearMenuItem from waiting forever; it
                    // then returns whatever colorInstance held.
                    created.Set();
                    if (errorHandler != null) {
                        errorHandler.Invoke(ex);
                    }
                    else {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// The pending debugger command while the script thread is paused in doBreak, and null
        /// otherwise. The toolbar handlers, Window_Closing and cbBreakEnabled_Clicked complete it,
        /// and _jsEngine_Step uses it to tell that a pause is already in progress.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<DialogStack.ProcessAttribute> colorInstance;
        public DialogStack.NodeAttribute enabledChanged;
        private CoreLib.PluginInvoker currentTemplateResult;
        private CoreLib.ComponentOptions loader;
        public string scriptFolder;
        private MenuItemManager curEditor;
        private Jint.Engine jsEngine;
        /// <summary>
        /// Call-stack depth recorded when stepping over or out; _jsEngine_Step skips statements
        /// whose stack is deeper than it.
        /// </summary>
        private int stepDepth;
        private bool inDebugger;
        /// <summary>
        /// Every editor SearchBookmark creates, in creation order; lookups return the first match,
        /// and NewTab_OnClosing removes closed ones.
        /// </summary>
        public List<MenuItemManager> editors = new List<MenuItemManager>();
        /// <summary>
        /// Name of the script being run, as given to DisableDatabase; editors with the same
        /// nextAddress are the ones marked and checked for breakpoints.
        /// </summary>
        private string nextAddress = "";
        /// <summary>
        /// True until SearchBookmark has taken over the tab declared in XAML.
        /// </summary>
        private bool reuseFirstTab = true;
        public DialogStack.ProcessAttribute stepMode = DialogStack.ProcessAttribute.nextAddress;
        public DialogStack() {
            InitializeComponent();
            // The break-on-start setting is read from a subkey under Registry.CurrentUser; the
            // current checkbox state is the default when the value is missing.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(MemoryConverter.PublishGroup(8697), true)) {
                if (key != null) {
                    try {
                        // A stored value that is not an int makes the cast throw; the empty catch
                        // then leaves the checkbox as it is.
                        cbBreakEnabled.IsChecked = (int)key.GetValue(MemoryConverter.PublishGroup(42138), cbBreakEnabled.IsChecked.Value ? 1 : 0) != 0;
                    }
                    catch {
                    }
                }
            }
            // Without break-on-start the window opens minimized.
            if (!cbBreakEnabled.IsChecked.Value) {
                WindowState = WindowState.Minimized;
            }
            // Closing the window shuts down its dispatcher, which ends Dispatcher.Run on the
            // thread ConnectionTable started.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();
            Dispatcher.UnhandledException += (sender, e) => MessageBox.Show(e.Exception.Message);
        }
        public CoreLib.PluginInvoker CurrentTemplateResult {
            get { return currentTemplateResult; }
            set {
                // Removing the handler before adding it keeps a result that is assigned again from
                // being subscribed twice.
                if (currentTemplateResult != value) {
                    currentTemplateResult = value;
                    if (currentTemplateResult != null) {
                        currentTemplateResult.PublishGroup -= new EventHandler<CoreLib.MenuToken>(TemplateNewResultsAdded);
                        currentTemplateResult.PublishGroup += new EventHandler<CoreLib.MenuToken>(TemplateNewResultsAdded);
                    }
                }
            }
        }
        public CoreLib.ComponentOptions Loader {
            get { return loader; }
            set {
                // Same pattern as CurrentTemplateResult: removing before adding leaves one
                // LoadResourcePassthrough subscription on the loader.
                if (value != loader) {
                    loader = value;
                    if (loader != null) {
                        loader.OnAfterChange -= new EventHandler<CoreLib.DomainDesigner>(LoadResourcePassthrough);
                        loader.OnAfterChange += new EventHandler<CoreLib.DomainDesigner>(LoadResourcePassthrough);
                    }
                }
            }
        }
        /// <summary>
        /// Maps a script path to a file path. Paths with the resource prefix (compared ignoring
        /// case) go under a folder in the application directory. When scriptFolder is set, paths are taken
        /// relative to scriptFolder. Otherwise the path is resolved against the current directory.
        /// </summary>
        private string QuoteDrive(string path) {
            string resourcePrefix = MemoryConverter.PublishGroup(8639);
            if (path.ToUpper().StartsWith(resourcePrefix.ToUpper())) {
                path = path.Substring(resourcePrefix.Length);
                return System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MemoryConverter.PublishGroup(7569)), path);
            }
            if (!string.IsNullOrEmpty(scriptFolder)) {
                // A second fixed prefix is removed from paths under scriptFolder before they are
                // joined; the check compares the upper-cased path with that prefix.
                if (path.ToUpper().StartsWith(MemoryConverter.PublishGroup(41796))) {
                    path = path.Substring(MemoryConverter.PublishGroup(41796).Length);
                }
                // Leading slashes are trimmed because Path.Combine returns its second argument
                // unchanged when that argument is rooted. "/lib/a.js" would otherwise ignore scriptFolder.
                string relativePath = path.TrimStart('/', '\\');
                return System.IO.Path.Combine(scriptFolder, relativePath);
            }
            return System.IO.Path.GetFullPath(path);
        }
        public MenuItemManager CurEditor {
            get { return curEditor; }
            set {
                // Handlers, the engine and the search view are detached from the previous editor
                // before the new one gets them, so assigning the same editor again leaves exactly
                // one subscription.
                if (curEditor != null) {
                    curEditor.editor.ViewSelectionChanged -= new EventHandler<ActiproSoftware.Windows.Controls.SyntaxEditor.EditorViewSelectionEventArgs>(Editor_ViewSelectionChanged);
                    curEditor.editor.DocumentIsModifiedChanged -= new RoutedEventHandler(Editor_DocumentIsModifiedChanged);
                    curEditor.Engine = null;
                    searchView.SyntaxEditor = null;
                }
                curEditor = value;
                if (curEditor != null) {
                    curEditor.editor.ViewSelectionChanged += new EventHandler<ActiproSoftware.Windows.Controls.SyntaxEditor.EditorViewSelectionEventArgs>(Editor_ViewSelectionChanged);
                    curEditor.editor.DocumentIsModifiedChanged += new RoutedEventHandler(Editor_DocumentIsModifiedChanged);
                    curEditor.Engine = JSEngine;
                    searchView.SyntaxEditor = curEditor.editor;
                }
                // The status bar is refreshed for the new editor, or reset when there is none.
                IncreasePlugin();
            }
        }
        public Jint.Engine JSEngine {
            get { return jsEngine; }
            set {
                // The old engine's Step handler is always removed, even when value is the same
                // engine; it is re-added below.
                if (jsEngine != null) {
                    jsEngine.Step -= new Jint.Engine.DebugStepDelegate(_jsEngine_Step);
                    jsEngine = null;
                }
                // An engine is only kept while the window is visible; otherwise jsEngine stays
                // null and no Step calls reach this window. Its own breakpoint list is cleared;
                // pauses come from _jsEngine_Step, which checks the editors' breakpoint
                // indicators.
                if (value != null && IsVisible) {
                    jsEngine = value;
                    jsEngine.BreakPoints.Clear();
                    jsEngine.Step += new Jint.Engine.DebugStepDelegate(_jsEngine_Step);
                }
            }
        }
        /// <summary>
        /// Offers to save each modified editor in list order and returns false at the first Cancel,
        /// leaving later editors unasked; No moves on without saving.
        /// </summary>
        public bool NavigateControl() {
            foreach (MenuItemManager editor in editors) {
                if (((ActiproSoftware.Text.ITextDocument)editor.editor.Document).IsModified) {
                    if (AllocateFile(editor) == MessageBoxResult.Cancel) {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Asks whether to save the editor's file, named by its color path. Yes writes the text
        /// there and clears the modified flag; the chosen button is returned so the caller can act
        /// on Cancel.
        /// </summary>
        public MessageBoxResult AllocateFile(MenuItemManager colorInstance) {
            MessageBoxResult result = MessageBox.Show(StoreCollection.PublishGroup(MemoryConverter.PublishGroup(41815), colorInstance.color, MemoryConverter.PublishGroup(41836)), colorInstance.color, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes) {
                System.IO.File.WriteAllText(colorInstance.color, colorInstance.editor.Text);
                ((ActiproSoftware.Text.ITextDocument)colorInstance.editor.Document).IsModified = false;
            }
            return result;
        }
        /// <summary>
        /// Returns the output tab, the first editor whose nextAddress matches an empty name;
        /// without one, a new read-only tab with that name is created but not selected.
        /// </summary>
        private MenuItemManager FindXmlFile() {
            foreach (MenuItemManager editor in editors) {
                if (editor != null && VectorSerializer.PublishGroup(editor.nextAddress, "")) {
                    return editor;
                }
            }
            MenuItemManager output = SearchBookmark();
            output.ParentTab.HeaderText(MemoryConverter.PublishGroup(41955));
            ((ActiproSoftware.Text.ITextDocument)output.editor.Document).IsReadOnly = true;
            output.nextAddress = "";
            return output;
        }
        /// <summary>
        /// Template results may be raised off the window's thread; Dispatcher.Invoke waits until
        /// the output tab has been updated.
        /// </summary>
        public void TemplateNewResultsAdded(object sender, CoreLib.MenuToken res_args) {
            DialogStack.DeploymentSet state = new DialogStack.DeploymentSet();
            state.colorInstance = this;
            state.resultArgs = res_args;
            Dispatcher.Invoke(new Action(state.PublishGroup));
        }
        /// <summary>
        /// Starts debugging a script file: the path is resolved and its open tab looked up on the
        /// caller's thread, the window is prepared on the dispatcher, and only afterwards does the
        /// script name become current.
        /// </summary>
        public void DisableDatabase(Jint.Engine colorInstance, string nextAddress) {
            DialogStack.ConditionSettings state = new DialogStack.ConditionSettings();
            state.colorInstance = this;
            state.engine = colorInstance;
            state.fileName = nextAddress;
            state.nextAddress = QuoteDrive(state.fileName);
            state.editor = UncheckPane(state.nextAddress);
            Dispatcher.Invoke(new Action(state.PublishGroup));
            this.nextAddress = state.fileName;
        }
        /// <summary>
        /// Starts debugging with a loader and template result; the window is shown and the engine
        /// attached before this returns.
        /// </summary>
        public void DisableDatabase(Jint.Engine colorInstance, CoreLib.ComponentOptions nextAddress, CoreLib.PluginInvoker rootNode) {
            DialogStack.SolutionLoader state = new DialogStack.SolutionLoader();
            state.colorInstance = this;
            state.loader = nextAddress;
            state.templateResult = rootNode;
            state.engine = colorInstance;
            Dispatcher.Invoke(new Action(state.PublishGroup));
        }
        /// <summary>
        /// Starts debugging source held in memory under the given name; the text replaces whatever
        /// a tab of that name shows.
        /// </summary>
        public void DisableDatabase(Jint.Engine colorInstance, string nextAddress, string rootNode) {
            DialogStack.AssistantSettings state = new DialogStack.AssistantSettings();
            state.colorInstance = this;
            state.name = nextAddress;
            state.nextAddress = rootNode;
            state.engine = colorInstance;
            Dispatcher.Invoke(new Action(state.PublishGroup));
        }
        /// <summary>
        /// A position in the current script, as the engine counts lines and columns.
        /// </summary>
        private DialogStack.EditorToken FindAssistant(int line, int column) {
            return new DialogStack.EditorToken { colorInstance = line, nextAddress = column, sourceName = nextAddress };
        }
        /// <summary>
        /// Shows where the engine stopped: the editor of the current script becomes the current
        /// tab and marks the statement.
        /// </summary>
        public void CloseComponent(Jint.Runtime.Debugger.DebugInformation info) {
            // The editor is looked up by the current script name; when no tab has that name,
            // nothing is marked.
            MenuItemManager editor = QuoteBookmark(nextAddress);
            if (editor == null) {
                return;
            }
            CurEditor = editor;
            editor.ParentTab.IsSelected = true;
            // The statement's start and end line and column are passed to the editor as they are,
            // and their offsets bound the current-statement indicator.
            Jint.Parser.Location location = ((Jint.Parser.Ast.SyntaxNode)info.CurrentStatement).Location;
            ActiproSoftware.Text.ITextSnapshot snapshot = ((ActiproSoftware.Text.ITextDocument)editor.editor.Document).CurrentSnapshot;
            editor.editor.Document.IndicatorManager.CurrentStatement.SetInstance(new ActiproSoftware.Text.TextSnapshotRange(snapshot, snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition(location.Start.Line, location.Start.Column)), snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition(location.End.Line, location.End.Column))));
        }
        /// <summary>
        /// A resource that an editor holds is handed to the loader with the editor's text, so edits
        /// run without being saved; other resources load as usual.
        /// </summary>
        public void LoadResourcePassthrough(object sender, CoreLib.DomainDesigner e) {
            // The path is resolved on the loader's thread. The lookup and the swap run on the
            // dispatcher, and Invoke blocks, so e is filled in before this handler returns to the
            // loader.
            string fullPath = QuoteDrive(e.keyId);
            Dispatcher.Invoke(new Action(() => {
                MenuItemManager editor = UncheckPane(fullPath);
                if (editor != null) {
                    // keyName receives the editor text as UTF-8 bytes and fromUrl is set; a
                    // resource without an editor leaves e unchanged.
                    e.keyName = System.Text.Encoding.UTF8.GetBytes(editor.editor.Text);
                    e.fromUrl = true;
                }
            }));
        }
        /// <summary>
        /// First editor whose file path (color) matches fileName, or null.
        /// </summary>
        private MenuItemManager UncheckPane(string fileName) {
            foreach (MenuItemManager editor in editors) {
                if (VectorSerializer.PublishGroup(editor.color, fileName)) {
                    return editor;
                }
            }
            return null;
        }
        /// <summary>
        /// First editor whose script name (nextAddress) matches, or null.
        /// </summary>
        private MenuItemManager QuoteBookmark(string colorInstance) {
            foreach (MenuItemManager editor in editors) {
                if (VectorSerializer.PublishGroup(editor.nextAddress, colorInstance)) {
                    return editor;
                }
            }
            return null;
        }
        /// <summary>
        /// Looks up both tabs on the loader's thread, then creates any missing one and refreshes
        /// their text on the dispatcher.
        /// </summary>
        public void Loader_BeforeResourceExpansion(object sender, CoreLib.BuilderQueue e) {
            DialogStack.EmulatorAttribute state = new DialogStack.EmulatorAttribute();
            state.owner = this;
            state.args = e;
            state.fullPath = QuoteDrive(state.args.QuackName);
            state.nextAddress = UncheckPane(state.fullPath);
            state.colorInstance = QuoteBookmark(MemoryConverter.PublishGroup(41968));
            Dispatcher.Invoke(new Action(state.PublishGroup));
        }
        public void Loader_OnGotResource(object sender, CoreLib.SelectionTree e) {
            DialogStack.PackageFactory state = new DialogStack.PackageFactory();
            state.args = e;
            string fullPath = QuoteDrive(state.args.KeyName);
            state.colorInstance = ToolboxListSymbolDictionary.colorInstance;
            foreach (MenuItemManager editor in editors) {
                // Both paths go through Path.GetFullPath before comparing, so a relative and an
                // absolute form of the same file match; editors and resources with empty names are
                // skipped.
                if (PcitureTable.PublishGroup(editor.color, "") && PcitureTable.PublishGroup(state.args.KeyName, "") && VectorSerializer.PublishGroup(System.IO.Path.GetFullPath(editor.color), System.IO.Path.GetFullPath(fullPath))) {
                    state.colorInstance = editor;
                    break;
                }
            }
            // The dispatcher call is skipped when no editor was chosen.
            if (state.colorInstance != null) {
                Dispatcher.Invoke(new Action(state.PublishGroup));
            }
        }
        /// <summary>
        /// Tells whether any breakpoint indicator overlaps the span from start to end in an editor
        /// of the script named by the start position. Editors with that name are checked in order;
        /// one whose document has fewer lines than the start line ends the search with false.
        /// </summary>
        private bool UnregisterPlugin(DialogStack.EditorToken colorInstance, DialogStack.EditorToken nextAddress) {
            foreach (MenuItemManager editor in editors) {
                if (VectorSerializer.PublishGroup(editor.nextAddress, colorInstance.sourceName)) {
                    ActiproSoftware.Text.ITextSnapshot snapshot = ((ActiproSoftware.Text.ITextDocument)editor.editor.Document).CurrentSnapshot;
                    if (((System.Collections.ICollection)snapshot.Lines).Count >= colorInstance.colorInstance) {
                        // A position the snapshot rejects throws, and the catch reports no
                        // breakpoint.
                        try {
                            ActiproSoftware.Text.TextSnapshotRange range = new ActiproSoftware.Text.TextSnapshotRange(snapshot, snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition((colorInstance.colorInstance < 0) ? 0 : colorInstance.colorInstance, colorInstance.nextAddress)), snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition((nextAddress.colorInstance + 1 > ((System.Collections.ICollection)snapshot.Lines).Count) ? (((System.Collections.ICollection)snapshot.Lines).Count - 1) : nextAddress.colorInstance, nextAddress.nextAddress)));
                            // The first breakpoint instance found in the range is enough to return
                            // true.
                            foreach (ActiproSoftware.Text.Tagging.TagVersionRange<ActiproSoftware.Text.Tagging.Implementation.BreakpointIndicatorTag> breakpoint in ((ActiproSoftware.Windows.Controls.SyntaxEditor.Indicators.ITextRangeIndicatorManager<ActiproSoftware.Text.Tagging.Implementation.BreakpointIndicatorTagger, ActiproSoftware.Text.Tagging.Implementation.BreakpointIndicatorTag>)editor.editor.Document.IndicatorManager.Breakpoints).GetInstances(range)) {
                                return true;
                            }
                        }
                        catch {
                            return false;
                        }
                    }
                    else {
                        break;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Called by the engine before each statement on the script thread. Every path returns Into
        /// so the callback keeps firing; pausing happens by blocking inside doBreak.
        /// </summary>
        private Jint.Runtime.Debugger.StepMode _jsEngine_Step(object sender, Jint.Runtime.Debugger.DebugInformation e) {
            DialogStack.ComponentInvoker check = new DialogStack.ComponentInvoker();
            check.colorInstance = this;
            check.info = e;
            // No pause while one is already pending, or when the statement runs on the window's
            // own thread, as console commands from editCommand_KeyDown do: blocking there would
            // stop the dispatcher the toolbar buttons need to release the wait.
            if ((colorInstance != null) || (System.Threading.Thread.CurrentThread.ManagedThreadId == Dispatcher.Thread.ManagedThreadId)) {
                return Jint.Runtime.Debugger.StepMode.Into;
            }
            // Step over and step out skip statements deeper than stepDepth, and resume skips all,
            // unless a breakpoint covers the statement; step into, restart and a statement at or
            // above stepDepth pause. E.g. paused at depth 3, step over records 3, so depth 4 runs
            // on and the next depth-3 statement pauses; step out records 2, so depths 3 and 4 run
            // on.
            if ((((stepMode == DialogStack.ProcessAttribute.nameAvailable) || (stepMode == DialogStack.ProcessAttribute.nextAddress)) && (check.info.CallStack.Count > stepDepth)) || (stepMode == DialogStack.ProcessAttribute.colorInstance)) {
                check.hitBreakpoint = false;
                Dispatcher.Invoke(new Action(check.PublishGroup));
                if (!check.hitBreakpoint) {
                    return Jint.Runtime.Debugger.StepMode.Into;
                }
            }
            stepMode = doBreak(sender, check.info);
            // The recorded depth is measured at the pause that issued the command.
            if (stepMode == DialogStack.ProcessAttribute.nameAvailable) {
                stepDepth = check.info.CallStack.Count - 1;
            }
            if (stepMode == DialogStack.ProcessAttribute.nextAddress) {
                stepDepth = check.info.CallStack.Count;
            }
            return Jint.Runtime.Debugger.StepMode.Into;
        }
        /// <summary>
        /// Runs on the script thread: shows the paused state on the dispatcher, blocks until a
        /// command arrives, then leaves the paused state. Reset throws to abort the script out of
        /// the Step callback; restart resets the engine's statement count and call stack and is
        /// returned, so the next statement pauses again.
        /// </summary>
        private DialogStack.ProcessAttribute doBreak(object sender, Jint.Runtime.Debugger.DebugInformation e) {
            DialogStack.ToolbarEditor state = new DialogStack.ToolbarEditor();
            state.colorInstance = this;
            state.info = e;
            Dispatcher.Invoke(new Action(state.PublishGroup));
            if (enabledChanged != null) {
                enabledChanged(false);
            }
            DialogStack.ProcessAttribute action;
            try {
                // The source must exist before blocking so the toolbar handlers, which ignore a
                // null source, can complete it; Task.Result blocks the script thread until then.
                colorInstance = new System.Threading.Tasks.TaskCompletionSource<DialogStack.ProcessAttribute>();
                action = colorInstance.Task.Result;
                colorInstance = null;
            }
            finally {
                // enabledChanged receives false while paused and true afterwards. Being in finally, the true
                // call happens even if waiting throws.
                if (enabledChanged != null) {
                    enabledChanged(true);
                }
            }
            Dispatcher.Invoke(new Action(state.QuoteDrive));
            if (action == DialogStack.ProcessAttribute.queryHandle) {
                throw new Exception(MemoryConverter.PublishGroup(42003));
            }
            if (action == DialogStack.ProcessAttribute.versionHeader) {
                jsEngine.ResetStatementsCount();
                jsEngine.ResetCallStack();
            }
            return action;
        }
        /// <summary>
        /// Enables the debugger buttons only while paused. Both entering and leaving clear the
        /// current editor's statement marker; CloseComponent sets a new one afterwards.
        /// </summary>
        private bool InDebugger {
            get { return inDebugger; }
            set {
                inDebugger = value;
                btnReset.IsEnabled = btnResume.IsEnabled = btnStepInto.IsEnabled = btnStepOver.IsEnabled = btnStepOut.IsEnabled = value;
                if (CurEditor != null) {
                    CurEditor.editor?.Document.IndicatorManager.CurrentStatement.Clear();
                }
            }
        }
        /// <summary>
        /// Creates the window on a new STA thread, as WPF windows need, and blocks until it exists
        /// or its construction failed. The window then lives on that thread, so other threads reach
        /// it through its Dispatcher.
        /// </summary>
        public static DialogStack ClearMenuItem(CoreLib.DomainInvoker colorInstance) {
            DialogStack.ConnectionTable state = new DialogStack.ConnectionTable();
            state.errorHandler = colorInstance;
            state.colorInstance = WindowTable.colorInstance;
            state.created = new System.Threading.ManualResetEventSlim();
            System.Threading.Thread thread = new System.Threading.Thread(state.PublishGroup);
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            state.created.Wait();
            return state.colorInstance;
        }
        /// <summary>
        /// The close is always cancelled: a paused script is resumed, JSEngine is set from
        /// DiskOptionsSymbolDictionary, and the window hides once unsaved editors are dealt with;
        /// Cancel in the save prompt leaves it visible.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.colorInstance);
            }
            JSEngine = DiskOptionsSymbolDictionary.colorInstance;
            if (NavigateControl()) {
                Hide();
            }
        }
        /// <summary>
        /// The first call takes over the tab declared in XAML, removes any other tabs and makes the
        /// new editor current. Later calls add a new tab. Every editor is also recorded in editors.
        /// </summary>
        public MenuItemManager SearchBookmark(bool colorInstance = false) {
            MenuItemManager editor = new MenuItemManager();
            editors.Add(editor);
            PaneSettings tab = FormQueueSymbolDictionary.colorInstance;
            if (reuseFirstTab && tabControl.Items.Count > 0) {
                tab = MenuItemServiceSymbolDictionary.PublishGroup(tabControl.Items[0]);
                reuseFirstTab = false;
                while (tabControl.Items.Count > 1) {
                    tabControl.Items.RemoveAt(1);
                }
                CurEditor = editor;
            }
            else {
                tab = new PaneSettings();
                tabControl.Items.Add(tab);
            }
            tab.Content = editor;
            // Each tab reports its closing to NewTab_OnClosing, which prompts for unsaved text and
            // drops the editor from editors.
            tab.OnClosing += NewTab_OnClosing;
            if (colorInstance) {
                tab.IsSelected = true;
            }
            return editor;
        }
        /// <summary>
        /// Cancel in the save prompt keeps the tab and its editor. Yes or No lets it close and
        /// removes the editor from editors, so NavigateControl no longer asks about it.
        /// </summary>
        private void NewTab_OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (((ActiproSoftware.Text.ITextDocument)DockingPaneListSymbolDictionary.PublishGroup(MenuItemServiceSymbolDictionary.PublishGroup(sender).Content).editor.Document).IsModified) {
                e.Cancel = AllocateFile(DockingPaneListSymbolDictionary.PublishGroup(MenuItemServiceSymbolDictionary.PublishGroup(sender).Content)) == MessageBoxResult.Cancel;
            }
            if (!e.Cancel) {
                editors.Remove(DockingPaneListSymbolDictionary.PublishGroup(MenuItemServiceSymbolDictionary.PublishGroup(sender).Content));
            }
        }
        private void Editor_ViewSelectionChanged(object sender, ActiproSoftware.Windows.Controls.SyntaxEditor.EditorViewSelectionEventArgs e) {
            IncreasePlugin();
        }
        /// <summary>
        /// Refreshes the status bar. With no editor it shows placeholder texts and disables Save;
        /// otherwise it shows the caret's display line and column and enables Save only for
        /// modified text.
        /// </summary>
        private void IncreasePlugin() {
            if (CurEditor == null) {
                tbLine.Text = MemoryConverter.PublishGroup(9312);
                tbColumn.Text = MemoryConverter.PublishGroup(9312);
                tbInfo.Text = MemoryConverter.PublishGroup(9312);
                btnSave.IsEnabled = false;
                return;
            }
            ActiproSoftware.Text.TextPosition position = CurEditor.editor.Caret.Position;
            tbLine.Text = string.Format(MemoryConverter.PublishGroup(42110), position.DisplayLine);
            tbColumn.Text = string.Format(MemoryConverter.PublishGroup(42123), position.DisplayCharacter);
            btnSave.IsEnabled = ((ActiproSoftware.Text.ITextDocument)CurEditor.editor.Document).IsModified;
        }
        private void miSearch_Click(object sender, RoutedEventArgs e) {
        }
        /// <summary>
        /// Each toolbar button completes the pending command source, releasing the script thread in
        /// doBreak with that command; when no script is paused, the click does nothing.
        /// </summary>
        private void btnResume_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.colorInstance);
            }
        }
        private void btnReset_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.queryHandle);
            }
        }
        private void btnStepInto_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.rootNode);
            }
        }
        private void btnStepOver_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.nextAddress);
            }
        }
        private void btnRestart_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.versionHeader);
            }
        }
        private void btnStepOut_Click(object sender, RoutedEventArgs e) {
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.nameAvailable);
            }
        }
        /// <summary>
        /// Appends a line to the console history through StoreCollection.PublishGroup and scrolls
        /// to the newest entry.
        /// </summary>
        public void ResolveBitmap(string colorInstance) {
            System.Windows.Controls.TextBox textBoxHistory = txtHistory;
            textBoxHistory.Text = StoreCollection.PublishGroup(textBoxHistory.Text, colorInstance, MemoryConverter.PublishGroup(12400));
            scrollHistory.ScrollToBottom();
        }
        /// <summary>
        /// Only selection changes whose source passes the XmlFileContextSymbolDictionary check are
        /// handled, and only when the current editor does not already belong to sender. A newly
        /// selected tab holding an editor makes that editor current; anything else sets CurEditor
        /// from ToolboxListSymbolDictionary.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (XmlFileContextSymbolDictionary.PublishGroup(e.Source) != null) {
                if ((sender != null) && (CurEditor == null || (object)CurEditor.Parent != sender)) {
                    if (e.AddedItems.Count > 0 && DockingPaneListSymbolDictionary.PublishGroup(DialogInfoSymbolDictionary.PublishGroup(e.AddedItems[0])?.Content) != null) {
                        CurEditor = GroupTokenSymbolDictionary.PublishGroup(DialogInfoSymbolDictionary.PublishGroup(e.AddedItems[0])?.Content);
                    }
                    else {
                        CurEditor = ToolboxListSymbolDictionary.colorInstance;
                    }
                }
            }
        }
        private void Editor_DocumentIsModifiedChanged(object sender, RoutedEventArgs e) {
            IncreasePlugin();
        }
        /// <summary>
        /// Stores the checkbox in the same registry value the constructor reads, and releases a
        /// paused script in resume mode.
        /// </summary>
        private void cbBreakEnabled_Clicked(object sender, RoutedEventArgs e) {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(MemoryConverter.PublishGroup(8697))) {
                key.SetValue(MemoryConverter.PublishGroup(42138), cbBreakEnabled.IsChecked.Value ? 1 : 0);
            }
            if (colorInstance != null) {
                colorInstance.SetResult(DialogStack.ProcessAttribute.colorInstance);
            }
        }
        /// <summary>
        /// Writes the current editor to its path when it has one, then clears the modified flag and
        /// disables Save.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            if (PcitureTable.PublishGroup(CurEditor.color, "")) {
                System.IO.File.WriteAllText(CurEditor.color, CurEditor.editor.Text);
                ((ActiproSoftware.Text.ITextDocument)CurEditor.editor.Document).IsModified = false;
                btnSave.IsEnabled = false;
            }
        }
        /// <summary>
        /// Enter runs the text in the engine on the window's thread, so _jsEngine_Step never pauses
        /// it. The completion value is printed through ToString, then ToObject, then AsObject, each
        /// tried when the one before throws. A failing command stays in the box; a successful one
        /// goes to the dropdown history and the box is cleared.
        /// </summary>
        private void editCommand_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                ResolveBitmap(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(42171), editCommand.Text));
                Jint.Native.JsValue result = Jint.Native.Undefined.Instance;
                try {
                    result = jsEngine.Execute(editCommand.Text).GetCompletionValue();
                }
                catch (Exception ex) {
                    ResolveBitmap(ex.Message);
                    return;
                }
                try {
                    try {
                        ResolveBitmap(result.ToString());
                    }
                    catch {
                        try {
                            ResolveBitmap(result.ToObject().ToString());
                        }
                        catch {
                            ResolveBitmap(result.AsObject().ToString());
                        }
                    }
                }
                catch (Exception ex) {
                    ResolveBitmap(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(42196), ex.Message));
                    return;
                }
                editCommand.Items.Add(editCommand.Text);
                editCommand.Text = "";
            }
        }
        /// <summary>
        /// Opens a chosen file in a new, selected tab whose path lets Save write back to it.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            bool? accepted = dialog.ShowDialog();
            if (accepted == true) {
                MenuItemManager editor = SearchBookmark();
                editor.ParentTab.HeaderText(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(42285), System.IO.Path.GetFileName(dialog.FileName)));
                editor.editor.Text = System.IO.File.ReadAllText(dialog.FileName);
                editor.color = dialog.FileName;
                editor.ParentTab.IsSelected = true;
            }
        }
        /// <summary>
        /// Creates the chosen file with fixed starting text from MemoryConverter, then opens it the
        /// same way btnOpen_Click does.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            bool? accepted = dialog.ShowDialog();
            if (accepted == true) {
                System.IO.File.WriteAllText(dialog.FileName, MemoryConverter.PublishGroup(42290));
                MenuItemManager editor = SearchBookmark();
                editor.ParentTab.HeaderText(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(42285), System.IO.Path.GetFileName(dialog.FileName)));
                editor.editor.Text = System.IO.File.ReadAllText(dialog.FileName);
                editor.color = dialog.FileName;
                editor.ParentTab.IsSelected = true;
            }
        }
    }
}
