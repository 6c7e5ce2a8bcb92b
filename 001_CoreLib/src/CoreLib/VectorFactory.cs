/*
 * Hosts form controls inside an HTML page that LiteHtml renders, with AngleSharp holding the
 * editable DOM. PublishGroup parses the markup, wraps each input, textarea, select and button
 * element in a ControlHtmlElement stored in the controls map, and then renders the serialized
 * tree. Mutation observers keep that map in step with later DOM edits: added subtrees are
 * registered, removed ones are unregistered, and attribute changes are forwarded to their control.
 * The renderer calls back through ShouldCreateElement and CreateElement to find controls by their
 * ident attribute. Clicks, changes and anchor links run script text through JSEngine, so JSEngine
 * must be set first.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Browser;
using AngleSharp.Common;
using LiteHtmlSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.ScriptedDOMPage;


namespace CoreLib
{
    public class VectorFactory : FormManager
    {
        /// <summary>
        /// Same text as the attribute literal used in the lookups below; the two must stay equal or
        /// controls can no longer be matched to their elements.
        /// </summary>
        public const string colorInstance = "data-control-ident";
        Container container;
        IconHelper scriptEngine;
        HtmlParser htmlParser;
        IHtmlDocument document;
        public Action rootNode;
        public Action nameAvailable;
        public Action queryHandle;
        public Action versionHeader;
        public Action lastNode;
        public Action previousFont;
        /// <summary>
        /// Keyed by LiteHtmlTagIdent. It is filled by RegisterControl, emptied by ClearControls and
        /// UnregisterControls, and read by CreateElement and the lookup helpers.
        /// </summary>
        Dictionary<int, ControlHtmlElement> controls = new Dictionary<int, ControlHtmlElement>();
        BuilderService scriptSource;
        Type[] scriptTypes;
        NetworkType invoker;
        public VectorFactory(Container container, NetworkType invoker, Type[] scriptTypes)
        {
            this.scriptTypes = scriptTypes;
            LiteHtmlContainer = container;
            this.invoker = invoker;
            // These callbacks are set before any page is rendered, so the container can ask which
            // tags become controls and fetch their ident while laying out.
            LiteHtmlContainer.ShouldCreateElementCallback = ShouldCreateElement;
            LiteHtmlContainer.CreateElementCallback = CreateElement;
            LiteHtmlContainer.AnchorClicked += new Action<string>(OnAnchorClicked);

            // Create HTML parser for outer and inner html
            htmlParser = new HtmlParser(new HtmlParserOptions(), BrowsingContext.New(Configuration.Default.With<IEventLoop>(p => new SynchronousEventLoop())));
        }
        public Container LiteHtmlContainer
        {
            get { return container; }
            private set { container = value; }
        }
        public IconHelper JSEngine
        {
            get { return scriptEngine; }
            set { scriptEngine = value; }
        }

        public event Action<ControlHtmlElement> NavigateControl;
        public event Action<ControlHtmlElement> AllocateFile;

        public event Action<string> FindXmlFile;
        public event Action DisableDatabase;
        public event Action<string> UncheckPane;
        public event Action QuoteBookmark;
        public event Action UnregisterPlugin;
        public BuilderService GetScriptSource
        {
            get { return scriptSource; }
            set { scriptSource = value; }
        }
        /// <summary>
        /// Gets the encodings that are registered on the current platform.
        /// </summary>
        private static IEnumerable<Tuple<string, System.Text.Encoding>> GetRegisteredEncodings()
        {
            foreach (var encodingInfo in System.Text.Encoding.GetEncodings())
            {
                yield return Tuple.Create(encodingInfo.Name, encodingInfo.GetEncoding());
            }
        }



        void OnAnchorClicked(string url)
        {
            if (url.StartsWith("anchor://", StringComparison.OrdinalIgnoreCase))
            {
                var script = url.Split(new[] { "anchor://" }, 2, StringSplitOptions.RemoveEmptyEntries)[0];

                JSEngine.EngineName = "anchor://" + url;
                JSEngine.UseJsFile(script);
            }
        }

        /// <summary>
        /// Copies each control's laid-out position and size from the rendered document onto the
        /// control. A control with no layout info keeps its current rectangle. Call this after
        /// rendering so the values are current.
        /// </summary>
        public void ClearMenuItem()
        {
            foreach (var control in controls.Values)
            {
                var info = LiteHtmlContainer.Document.GetElementInfo(control.LiteHtmlTagIdent);
                if (info != null)
                {
                    control.SetRect(info.PosX, info.PosY, info.Width, info.Height);
                }
            }
        }
        /// <summary>
        /// Builds a fresh script engine that exposes four fixed helper types plus the caller's
        /// scriptTypes, and replaces any engine set earlier.
        /// </summary>
        public void QuoteDrive()
        {
            JSEngine = new IconHelper(null, new[]
            {
                typeof(MethodStream),
                typeof(ProjectConverter),
                typeof(VectorHelper),
                typeof(PathSerializer)

            }.Concat(scriptTypes), false);
            JSEngine.EngineName = "host://globalScript";
        }
        /// <summary>
        /// Loads a page: the old controls leave the DOM, the HTML is parsed, its controls are
        /// registered, later changes to the tree are watched, and the page is rendered.
        /// </summary>
        public void PublishGroup(string html)
        {
            // Old controls are told they left the DOM before the new document replaces them, so
            // their teardown still sees the previous state.
            ClearControls();
            document = htmlParser.ParseDocument(html);
            // Registration walks the tree before the observer is connected. Because of that, the
            // parse itself produces no mutation records and no control is added twice.
            RegisterControls(document.DocumentElement);
            // One observer covers child changes anywhere in the tree. Attribute changes are
            // watched by a separate observer on each control, set up in RegisterControl.
            new MutationObserver(OnMutation).Connect(document.DocumentElement, childList: true, subtree: true);
            SearchBookmark();
        }

        public void SearchBookmark()
        {
            // Renders the AngleSharp tree serialized back to HTML, so DOM edits made through the
            // parser show up only after this is called again.
            LiteHtmlContainer.Render(document.DocumentElement.OuterHtml);
        }
        private void ClearControls()
        {
            // Skipped on the first load, when no document exists yet. The controls map is then
            // empty anyway.
            if (document != null)
            {
                foreach (var ctrl in controls.Values)
                {
                    ctrl.TriggerRemovedFromDom();
                }
                controls.Clear();
            }
        }
        private INode[] AppendHtml(IElement parent, string html)
        {
            // Parses the fragment in the context of the parent, then moves each node under it in
            // order. The returned array lists only the top-level nodes added.
            var nodes = htmlParser.ParseFragment(html, parent).ToArray();

            foreach (var node in nodes)
            {
                parent.AppendChild(node);
            }
            return nodes;
        }

        /// <summary>
        /// Depth-first search: the node itself is checked before its children, so the first control
        /// in document order wins. It returns null if the subtree holds no registered control.
        /// </summary>
        private ControlHtmlElement FindControl(INode node)
        {
            var element = node as IHtmlElement;
            if (element != null)
            {
                if (element.HasAttribute("data-control-ident"))
                {
                    ControlHtmlElement control;

                    // An ident that is not a whole number makes int.Parse throw. An ident with no
                    // entry in the map falls through to the children.
                    if (controls.TryGetValue(int.Parse(element.GetAttribute("data-control-ident")), out control))
                    {
                        return control;
                    }
                }
            }
            return node
                .ChildNodes
                .Select(FindControl)
                .FirstOrDefault(p => p != null);
        }


        private ControlHtmlElement AppendHtmlAndFindControl(IElement parent, string html)
        {
            return AppendHtml(parent, html)
                .Select(FindControl)
                .FirstOrDefault(p => p != null);
        }

        /// <summary>
        /// When an invoker is supplied, processing is handed to it as an action, for example to run
        /// on another thread. Without one, the records are handled right away on the calling
        /// thread.
        /// </summary>
        private void OnMutation
            (IMutationRecord[] records, MutationObserver
            observer
            )
        {
            if (invoker == null)
            {
                ProcessMutations(records, observer);
            }
            else
            {
                invoker(() => ProcessMutations(records, observer));
            }
        }
        /// <summary>
        /// Walks every element in the subtree, not only the top node. A control nested inside an
        /// added container is therefore registered as well.
        /// </summary>
        private void RegisterControls(INode node)
        {
            if (node as IHtmlElement != null)
            {
                RegisterControl(node as IHtmlElement);
            }

            foreach (var child in node.ChildNodes)
            {
                RegisterControls(child);
            }
        }

        /// <summary>
        /// Mirrors RegisterControls for a removed subtree. Each registered control is notified and
        /// then dropped from the map, while elements that are not controls are only descended into.
        /// </summary>
        private void UnregisterControls(INode node)
        {
            if (node as IHtmlElement != null)
            {
                var element = node as IHtmlElement;
                if (element.HasAttribute("data-control-ident"))
                {
                    ControlHtmlElement ctrl;

                    if (controls.TryGetValue(int.Parse(element.GetAttribute("data-control-ident")), out ctrl))
                    {
                        ctrl.TriggerRemovedFromDom();
                        // The entry is removed by the control's own ident, which is the key
                        // RegisterControl used when it added the control.
                        controls.Remove(ctrl.LiteHtmlTagIdent);
                    }
                }
            }

            foreach (var child in node.ChildNodes)
            {
                UnregisterControls(child);
            }
        }
        private void ProcessMutations(IMutationRecord[] records, MutationObserver observer)
        {
            foreach (var record in records)
            {
                // Within a single record, added nodes are registered before removed nodes are
                // unregistered.
                if (record.Type == "childList")
                {
                    if (record.Added != null)
                    {
                        foreach (var added in record.Added)
                        {
                            RegisterControls(added);
                        }
                    }
                    if (record.Removed != null)
                    {
                        foreach (var removed in record.Removed)
                        {
                            UnregisterControls(removed);
                        }
                    }
                }
                else if (record.Type == "attributes")
                {
                    var target = record.Target as IHtmlElement;
                    if (target != null)
                    {
                        if (target.HasAttribute("data-control-ident"))
                        {
                            ControlHtmlElement ctrl;
                            if (controls.TryGetValue(int.Parse(target.GetAttribute("data-control-ident")), out ctrl))
                            {
                                // Only elements that carry an ident and are still registered get
                                // attribute updates. The control receives the element and the name
                                // of the changed attribute.
                                ctrl.DoAttributeChanged(ctrl, target, record.AttributeName);
                            }
                        }
                    }
                }
            }
        }


        private void RegisterControl(IHtmlElement element)
        {
            // CreateControl returns null for elements that are not controls, such as hidden inputs
            // or plain divs. Those elements get no map entry, handlers or observer.
            var control = CreateControl(element);
            if (control != null)
            {
                control.LiteHtmlContainer = LiteHtmlContainer;
                control.Clicked += new Action<ControlHtmlElement>(OnControlClicked);
                control.Changed += new Action<ControlHtmlElement>(OnControlChanged);
                // Dictionary.Add throws if another control already holds this ident, so idents
                // must be unique across the page.
                controls.Add(control.LiteHtmlTagIdent, control);
                NavigateControl?.Invoke(control);


                var observer = new MutationObserver(OnMutation);

                // This observer watches only this element's attributes. Child changes are already
                // covered by the document-wide observer.
                observer.Connect(element, childList: false, subtree: false, attributes: true);
            }
        }
        /// <summary>
        /// Runs the control's onchange script, if it has one, under a name built from the control
        /// ID. For example a control with ID "qty" runs as "qty#onchange".
        /// </summary>
        private void OnControlChanged(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnChangeExpression))
            {
                JSEngine.EngineName = "" + control.ID + "#onchange";
                JSEngine.UseJsFile(control.OnChangeExpression);
            }
        }
        /// <summary>
        /// Same pattern as OnControlChanged, with the name suffix "#onclick". The script result is
        /// not used.
        /// </summary>
        private void OnControlClicked(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnClickExpression))
            {
                JSEngine.EngineName = "" + control.ID + "#onclick";
                var result = JSEngine.UseJsFile(control.OnClickExpression);
            }
        }

        /// <summary>
        /// Maps an element to its control wrapper. Inputs are chosen by their type string: text,
        /// password, number and file share the text box wrapper.
        /// </summary>
        private ControlHtmlElement CreateControl(IHtmlElement element)
        {
            if (element as IHtmlInputElement != null)
            {
                var p = element as IHtmlInputElement;
                var inputType = p.Type;
                switch (inputType)
                {
                    case "text":
                    case "password":
                    case "number":
                    case "file":
                        return new TextBoxControlHtmlElement(p, invoker);
                    case "checkbox":
                        return new CheckableControlHtmlElement(p, invoker);
                    case "radio":
                        return new RadioControlHtmlElement(p, invoker);
                    case "button":
                        return new ButtonControlHtmlElement(p, invoker);
                    case "range":
                        return new RangeControlHtmlElement(p, invoker);
                    case "hidden":
                        // A hidden input is not a control and returns null. Any input type not
                        // listed also returns null and is never registered.
                        return null;
                }
                return null;
            }
            if (element as IHtmlTextAreaElement != null)
            {
                return new TextBoxControlHtmlElement(element, invoker);
            }
            if (element as IHtmlSelectElement != null)
            {
                return new SelectControlHtmlElement(element, invoker);
            }
            if (element as IHtmlButtonElement != null)
            {
                return new ButtonControlHtmlElement(element, invoker);
            }
            return null;
        }
        /// <summary>
        /// Case-insensitive tag check, so "INPUT" and "input" both match. It covers the same four
        /// tags as CreateControl, but a match can still give no control, for example a hidden
        /// input.
        /// </summary>
        private bool ShouldCreateElement(string tag)
        {
            var name = tag.ToLowerInvariant();
            return name == "input"
                || name == "textarea"
                || name == "select"
                || name == "button";
        }
        /// <summary>
        /// Called by the renderer with attributes as newline-separated name=value lines. It returns
        /// the ident of a registered control, and 0 when there is no attribute text, no ident
        /// attribute or no such control.
        /// </summary>
        private int CreateElement(string tag, string attributes, ElementInfo info)
        {
            if (string.IsNullOrEmpty(attributes))
            {
                return 0;
            }
            foreach (var p in attributes.Split('\x0A'))
            {
                // Only the text up to a second '=' is kept as the value. The first ident attribute
                // found decides the result, whether or not a control matches it.
                var pair = p.Split('=');
                if (pair.Length > 1)
                {
                    switch (pair[0].ToLower())
                    {
                        case "data-control-ident":
                            ControlHtmlElement control;
                            // Worked case: "class=a\ndata-control-ident=7" parses to 7. If control
                            // 7 is registered, AllocateFile fires and 7 is returned; otherwise the
                            // result is 0.
                            var ident = int.Parse(pair[1]);
                            if (controls.TryGetValue(ident, out control))
                            {
                                AllocateFile?.Invoke(control);
                                return ident;
                            }
                            else
                            {
                                return 0;
                            }

                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// These raise helpers invoke their event or delegate only when a handler is attached, so
        /// they do nothing when none is set.
        /// </summary>
        private void RaiseDisableDatabase()
        {
            DisableDatabase?.Invoke();
        }
        private void RaiseUncheckPane(string value)
        {
            UncheckPane?.Invoke(value);
        }

        private void RaiseRootNode()
        {
            rootNode?.Invoke();
        }
        private void RaiseLastNode()
        {
            lastNode?.Invoke();
        }
        private void RaiseQueryHandle()
        {
            queryHandle?.Invoke();
        }
        private void RaiseVersionHeader()
        {
            versionHeader?.Invoke();
        }

        private void RaiseNameAvailable()
        {
            nameAvailable?.Invoke();
        }

        private void RaiseQuoteBookmark()
        {
            QuoteBookmark?.Invoke();
        }

        private IElement[] QuerySelectorAll(string selector)
        {
            return document.QuerySelectorAll(selector).ToArray();
        }
        /// <summary>
        /// Linear scan of the registered controls; if two share an ID, the first one in map order
        /// is returned.
        /// </summary>
        private ControlHtmlElement GetControlById(string id)
        {
            return controls.Values.FirstOrDefault(p => p.ID == id);
        }
        /// <summary>
        /// Looks up only the first element that matches the selector; a control further down the
        /// match list is not returned.
        /// </summary>
        private ControlHtmlElement GetControlBySelector(string selector)
        {
            var element = document.QuerySelector(selector);
            return controls.Values.FirstOrDefault(p => p.HtmlElement == element);
        }
        /// <summary>
        /// Keeps document order from the selector and drops matched elements that have no
        /// registered control.
        /// </summary>
        private ControlHtmlElement[] GetControlsBySelector(string selector)
        {
            return document.QuerySelectorAll(selector)
                .Select(GetControlByElement)
                .Where(p => p != null)
                .ToArray();
        }
        private ControlHtmlElement GetControlByElement(IElement element)
        {
            return controls.Values.FirstOrDefault(p => p.HtmlElement == element);
        }


        private void RaisePreviousFont()
        {
            previousFont?.Invoke();
        }

        /// <summary>
        /// Runs each queued action at once on the calling thread. Nothing is ever pending, so
        /// cancelling or spinning has no work to do.
        /// </summary>
        class SynchronousEventLoop : IEventLoop
        {
            public SynchronousEventLoop()
            {
            }

            void IEventLoop.CancelAll()
            {
            }

            void IEventLoop.Spin()
            {
            }

            ICancellable IEventLoop.Enqueue(Action<System.Threading.CancellationToken> action, TaskPriority priority)
            {
                // Just execute, the event loop is artificial here
                action(System.Threading.CancellationToken.None);

                // The action has already finished by the time this returns, so the handle reports
                // completed and not running, and Cancel does nothing.
                return new FinishedCancellable();
            }

            sealed class FinishedCancellable : ICancellable
            {
                public FinishedCancellable()
                {
                }

                public bool IsCompleted => true;

                public bool IsRunning => false;

                public void Cancel()
                {
                }
            }
        }
        private class PositionedElement
        {
            public int Position;
            public IElement Element;
        }

        private static class NoOp
        {
            public static void Run()
            {
            }
        }

        /// <summary>
        /// An entry qualifies when its position is past the engine's LastNode. For example, with
        /// LastNode 3, position 4 qualifies and position 3 does not.
        /// </summary>
        private bool IsInsertTarget(PositionedElement entry) => entry.Position > JSEngine.LastNode;

        private bool IsAppendTarget(PositionedElement entry) => entry.Position > JSEngine.LastNode;
    }
}
