/*
 * A WPF user control hosts a syntax editor whose completion list and hover popups come from a live
 * Jint engine, which the host assigns to the public Engine field. Setting SyntaxType loads a
 * syntax language and registers a DomainCollection on it that points back at this control. Typing
 * a period or running the auto-complete command reads tokens backward from the caret to rebuild
 * the expression before it. That expression is then evaluated, and the list is filled with either
 * the engine's global names or the reflected members of the wrapped CLR object. Hover works the
 * same way, but it shows the evaluated result as escaped HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.JavaScript.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Utility;
using IxdaRex;
using System.Windows.Input;
using System.Collections;
using System.ComponentModel;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for MenuItemManager.xaml
    /// </summary>
    public partial class MenuItemManager : UserControl
    {
        /// <summary>
        /// Quick-info provider that evaluates the text ending at the hovered offset; parent must be
        /// set, which SetCurrentHighlighter does, or RequestSession always returns false.
        /// </summary>
        public class DomainCollection : QuickInfoProviderBase
        {
            public MenuItemManager parent;

            /// <summary>
            /// Only CommandLoader contexts are accepted, matching the type GetContext produces.
            /// </summary>
            protected override IEnumerable<Type> ContextTypes
            {
                get
                {
                    Type[] res = new Type[1];
                    res[0] = typeof(CommandLoader);
                    return res;
                }
            }

            /// <summary>
            /// Keeps the offset twice: as an int to position a snapshot reader, and as a
            /// snapshot-bound offset to anchor the popup later.
            /// </summary>
            public override object GetContext(IEditorView view, int offset)
            {
                TextSnapshotOffset SnapshotOffset = new TextSnapshotOffset(view.CurrentSnapshot, offset);
                CommandLoader loader = new CommandLoader();
                loader.Offset = offset;
                loader.SnapshotOffset = SnapshotOffset;
                return loader;
            }

            protected override bool RequestSession(IEditorView view, object context)
            {
                ITextSnapshotReader reader = view.SyntaxEditor.ActiveView.GetReader();
                reader.Offset = ((CommandLoader)context).Offset;
                string tst = "";
                // The forward read followed by one reverse read yields the token the backward walk
                // starts from, and its lexer decides whether quick info applies.
                IToken token = reader.ReadToken();
                token = reader.ReadTokenReverse();
                // A null token also cancels, because the null-conditional chain yields null, which
                // never equals the default lexer key.
                if ((token as IMergableToken)?.Lexer.Key != DefaultLexer.DefaultLexerKey)
                {
                    return false;
                }
                else
                {
                    // Prepending each token's text rebuilds the expression in source order up to
                    // the nearest whitespace or newline; for "a.b" the reverse reads give "b", "."
                    // and "a", so tst grows from "b" to ".b" to "a.b".
                    while (token != null && token.Key != DefaultLexer.WhiteSpaceTokenKey && token.Key != DefaultLexer.NewLineTokenKey)
                    {
                        tst = reader.TokenText + tst;
                        token = reader.ReadTokenReverse();
                    }
                }
                QuickInfoSession session = new QuickInfoSession();
                session.Context = context;
                // Without a parent, an engine or any collected text, no popup is shown.
                if ((parent == null) || (parent.Engine == null) || (String.IsNullOrEmpty(tst)))
                {
                    return false;
                }
                else
                {
                    string text;
                    try
                    {
                        // Hovering runs the collected text as script in the shared engine and
                        // shows the value of its last statement; a thrown exception becomes popup
                        // text instead of cancelling the session.
                        text = parent.Engine.Execute(tst).GetCompletionValue().ToString();
                    }
                    catch (Exception e)
                    {
                        text = "Error: " + e.Message;
                    }
                    // Both the expression and its result pass through SecurityElement.Escape
                    // before being placed in the markup.
                    session.Content = new HtmlContentProvider("<html>"
                        + "<head>"
                        + "<style type='text/css'>" + "</style>"
                        + "</head>"
                        + "<body style='background-color: #eff7fc;'>"
                        + "<div>Symbol Completion List under '" + System.Security.SecurityElement.Escape(tst) + "' context:</div>"
                        + "<div>" + System.Security.SecurityElement.Escape(text) + "</div>"
                        + "</body>").GetContent();
                    // The popup is anchored on a zero-length range at the hovered snapshot offset.
                    var trackingContextRange = new TextSnapshotRange(((CommandLoader)context).SnapshotOffset);
                    session.Open(view, trackingContextRange.TextRange);
                    return true;
                }
            }
        }

        /// <summary>
        /// Carries the hover position from GetContext to RequestSession.
        /// </summary>
        public class CommandLoader
        {
            public int Offset;
            public TextSnapshotOffset SnapshotOffset;

            public CommandLoader()
            {

            }
        }

        /// <summary>
        /// Supplied by the host; while it is null, both completion and quick info do nothing.
        /// </summary>
        public Engine Engine;
        private SelectionEditor selectionEditor;
        /// <summary>
        /// Overwritten with the key of each newly assigned language by Document_LanguageChanged.
        /// </summary>
        public string rootNode;
        public string color = "";
        public string nextAddress = "";
        public PaneSettings ParentTab
        {
            get
            {
                return ((PaneSettings)this.Parent);
            }
        }

        /// <summary>
        /// The language is reloaded only when the value changes, so assigning the current value
        /// again does nothing.
        /// </summary>
        public SelectionEditor SyntaxType
        {
            get { return selectionEditor; }
            set
            {
                if (selectionEditor != value)
                {
                    selectionEditor = value;
                    SetCurrentHighlighter(value);
                }
            }
        }
        
        /// <summary>
        /// Drops the editor's own auto-complete bindings and routes that command to NavigateControl
        /// through a class-level binding instead.
        /// </summary>
        public MenuItemManager()
        {
            InitializeComponent();
            // Iterates backward so that RemoveAt does not shift a not-yet-checked binding into the
            // current index.
            for (int i = editor.CommandBindings.Count - 1; i >= 0; i--)
            {
                if (editor.CommandBindings[i].Command == EditorCommands.RequestIntelliPromptAutoComplete)
                {
                    editor.CommandBindings.RemoveAt(i);
                }
            }
            SyntaxType = SelectionEditor.nextAddress;
            editor.DocumentTextChanged += new EventHandler<EditorSnapshotChangedEventArgs>(OnEditorDocumentTextChanged);
            editor.Document.LanguageChanged += Document_LanguageChanged;

            editor.Document.TabSize = 3;
            editor.Document.AutoConvertTabsToSpaces = true;

            // A class binding applies to every MenuItemManager instance, which is why the static
            // handler casts the sender back to an instance.
            System.Windows.Input.CommandManager.RegisterClassCommandBinding(
                typeof(MenuItemManager),
                new CommandBinding(
                    EditorCommands.RequestIntelliPromptAutoComplete,
                    OnRequestIntelliPromptAutoCompleteExecuted));

            // Registers the classification types defined by DisplayItemClassificationTypeProvider.
            IEnumerable<IClassificationType> loadedClassificationTypes = new DisplayItemClassificationTypeProvider().RegisterAll();
        }

        /// <summary>
        /// One value loads custom.langx, the other builds the JavaScript language, and any other
        /// value leaves the language unchanged; both branches register a ServerHelper and a
        /// DomainCollection bound to this control.
        /// </summary>
        private void SetCurrentHighlighter(SelectionEditor color)
        {
            var serializer = new ActiproSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer();
            string filename = "";

            if (color == SelectionEditor.nextAddress)
            {
                // The file is resolved next to the executing assembly, not the working directory.
                filename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "custom.langx");

                try
                {
                    var lang = serializer.LoadFromFile(filename);
                    lang.RegisterService<ServerHelper>(new ServerHelper());
                    lang.RegisterService<DomainCollection>(new DomainCollection() { parent = this });
                    
                    editor.Document.Language = lang;
                }
                catch (Exception ex)
                {
                    // If loading fails, the file name and error are shown and the editor keeps its
                    // previous language.
                    MessageBoxResult resultloadfail = MessageBox.Show("Could not load language from '" + filename + "'\n" + ex.Message);
                }
            }
            else if (color == SelectionEditor.rootNode)
            {
                var lang = new JavaScriptSyntaxLanguage();
                lang.RegisterService<ServerHelper>(new ServerHelper());
                lang.RegisterService<DomainCollection>(new DomainCollection() { parent = this });

                editor.Document.TabSize = 3;
                editor.Document.AutoConvertTabsToSpaces = true;

                editor.Document.Language = lang;
            }
        }

        private void Document_LanguageChanged(object sender, SyntaxLanguageChangedEventArgs e)
        {
            rootNode = e.NewLanguage.Key;
        }

        /// <summary>
        /// The sender is the MenuItemManager the class binding matched.
        /// </summary>
        private static void OnRequestIntelliPromptAutoCompleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((MenuItemManager)sender).NavigateControl(true);
        }
        
        /// <summary>
        /// Automatic completion starts only when the typed text is exactly one period.
        /// </summary>
        private void OnEditorDocumentTextChanged(object sender, EditorSnapshotChangedEventArgs e)
        {
            var s = e.TypedText;
            if (s == ".")
            {
                NavigateControl(false);
            }
        }

        private void NavigateControl(bool parseAllWords)
        {
            // Moves keyboard focus to the editor before its active view and caret are read.
            bool hasFocus = ((UIElement)editor).Focus();
            string tst = "";

            IEditorView view = editor.ActiveView;
            // The reader starts at the caret of the active view.
            ITextSnapshotReader reader = view.GetReader();
            IToken token = reader.ReadToken();
            string valid = (token as IMergableToken)?.Lexer.Key;
            // Completion applies only inside text lexed by the default lexer.
            if (valid != DefaultLexer.DefaultLexerKey)
            {
                return;
            }
            // Steps back past the nearest preceding period, so "a.b.c" with the caret at its end
            // collects "a.b" and lists that object's members.
            bool isVisible = reader.ReadCharacterReverseThrough('.');
            token = reader.ReadTokenReverse();
            while (token != null && token.Key != DefaultLexer.WhiteSpaceTokenKey && token.Key != DefaultLexer.NewLineTokenKey)
            {
                tst = reader.TokenText + tst;
                token = reader.ReadTokenReverse();
            }

            // Checked only after the text is collected; with no engine, no session opens.
            if (Engine == null)
            {
                return;
            }

            CompletionSession session = new CompletionSession();
            // The popup always shows, even for a single match; unmatched items are filtered, and
            // matching ignores case and uses the display text.
            session.CanCommitWithoutPopup = false;
            session.CanFilterUnmatchedItems = true;
            session.MatchOptions = CompletionMatchOptions.IsCaseInsensitive | CompletionMatchOptions.TargetsDisplayText;

            object context = this;
            try
            {
                // With no expression, each own property of the engine's global object is listed,
                // with its key-value pair as the item content.
                if (String.IsNullOrEmpty(tst))
                {
                    var initlist = Engine.Global.GetOwnProperties();
                    foreach (KeyValuePair<string, Jint.Runtime.Descriptors.PropertyDescriptor> li in initlist)
                    {
                        var li1 = li;
                        session.Items.Add(new ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem(li.Key, new CommonImageSourceProvider(CommonImage.FieldPublic), new DirectContentProvider(li1)));
                    }
                }
                else
                {
                    // Non-object results such as primitives open nothing, and objects that are not
                    // IObjectWrapper open a session with no items.
                    var result = Engine.Execute(tst).GetCompletionValue();
                    if (!result.IsObject())
                    {
                        return;
                    }
                    if (result.AsObject() is Jint.Runtime.Interop.IObjectWrapper)
                    {
                        // The CLR object behind the wrapper is reflected, and its properties,
                        // methods, fields and events each become an item with a matching icon.
                        context = ((Jint.Runtime.Interop.IObjectWrapper)result.AsObject()).Target;

                        Type type = context.GetType();
                        var properties = type.GetProperties();
                        foreach (var property in properties)
                        {
                            if (!property.IsSpecialName)
                            {
                                session.Items.Add(new CompletionItem(property.Name, new CommonImageSourceProvider(CommonImage.PropertyPublic), new DirectContentProvider(property)));
                            }
                        }
                        var methods = type.GetMethods();
                        foreach (var method in methods)
                        {
                            if (!method.IsSpecialName && method.IsPublic)
                            {
                                session.Items.Add(new CompletionItem(method.Name, new CommonImageSourceProvider(CommonImage.MethodPublic), new DirectContentProvider(method)));
                            }
                        }
                        var fields = type.GetFields();
                        foreach (var field in fields)
                        {
                            if (!field.IsSpecialName)
                            {
                                if (field.IsPublic)
                                {
                                    session.Items.Add(new ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem(field.Name, new CommonImageSourceProvider(CommonImage.FieldPublic), new DirectContentProvider(field)));
                                }
                            }
                        }
                        
                        // Multicast events appear as their add and remove accessor method names,
                        // while other events appear under the event name.
                        var events = type.GetEvents();
                        foreach (var ev in events)
                        {
                            if (ev.IsMulticast)
                            {
                                session.Items.Add(new CompletionItem(ev.AddMethod.Name, new CommonImageSourceProvider(CommonImage.EventPublic), new DirectContentProvider(ev.AddMethod)));
                                session.Items.Add(new CompletionItem(ev.RemoveMethod.Name, new CommonImageSourceProvider(CommonImage.EventPublic), new DirectContentProvider(ev.RemoveMethod)));
                            }
                            else
                            {
                                session.Items.Add(new CompletionItem(ev.Name, new CommonImageSourceProvider(CommonImage.EventPublic), new DirectContentProvider(ev)));
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception during evaluation or reflection ends silently, with no popup.
                return;
            }
            // Opens at the caret of the active view.
            session.Open(editor.ActiveView);
        }
    }
}
