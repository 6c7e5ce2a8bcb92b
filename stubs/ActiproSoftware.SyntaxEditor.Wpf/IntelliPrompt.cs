// Stand-in for the Actipro IntelliPrompt (not served by any registry): a completion list opens as
// a plain menu at the editor and puts the chosen item's text at the caret; quick info opens as the
// editor's tool tip, showing its content as text. The editor asks no quick-info provider by itself.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    [Flags]
    public enum CompletionMatchOptions
    {
        IsCaseInsensitive = 1,
        TargetsDisplayText = 2
    }

    public enum CommonImage
    {
        FieldPublic,
        PropertyPublic,
        MethodPublic,
        EventPublic
    }

    /// <summary>
    /// Gives the quick info of a place in the text: its context, then a session for it.
    /// </summary>
    public abstract class QuickInfoProviderBase
    {
        protected virtual IEnumerable<Type> ContextTypes => Array.Empty<Type>();

        public abstract object GetContext(IEditorView view, int offset);

        protected abstract bool RequestSession(IEditorView view, object context);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CommonImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImage image)
        {
        }
    }

    /// <summary>
    /// Content given as it is.
    /// </summary>
    public class DirectContentProvider
    {
        public DirectContentProvider(object content)
        {
        }
    }

    /// <summary>
    /// HTML content; without a renderer it is shown as its text.
    /// </summary>
    public class HtmlContentProvider
    {
        private readonly string html;

        public HtmlContentProvider(string html)
        {
            this.html = html;
        }

        public object GetContent()
        {
            return html;
        }
    }

    public class CompletionItem
    {
        public CompletionItem(string text, CommonImageSourceProvider imageSourceProvider, DirectContentProvider descriptionProvider)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class CompletionSession
    {
        public bool CanCommitWithoutPopup { get; set; }

        public bool CanFilterUnmatchedItems { get; set; }

        public CompletionMatchOptions MatchOptions { get; set; }

        public IList<CompletionItem> Items { get; } = new List<CompletionItem>();

        /// <summary>
        /// Shows the items as a menu at the editor; choosing one inserts its text at the caret.
        /// </summary>
        public void Open(IEditorView view)
        {
            var editor = view.SyntaxEditor;
            var menu = new ContextMenu { PlacementTarget = editor, Placement = PlacementMode.Bottom };
            foreach (var item in Items)
            {
                var entry = new MenuItem { Header = item.Text };
                entry.Click += (sender, e) =>
                {
                    int caret = editor.CaretIndex;
                    editor.Text = editor.Text.Insert(caret, item.Text);
                    editor.CaretIndex = caret + item.Text.Length;
                };
                menu.Items.Add(entry);
            }
            menu.IsOpen = true;
        }
    }

    public class QuickInfoSession
    {
        public object Context { get; set; }

        public object Content { get; set; }

        /// <summary>
        /// Shows the content as the editor's tool tip.
        /// </summary>
        public void Open(IEditorView view, TextRange range)
        {
            view.SyntaxEditor.ToolTip = new ToolTip { Content = Content, IsOpen = true };
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// The classification types of the IntelliPrompt's items; without highlighting there are none.
    /// </summary>
    public class DisplayItemClassificationTypeProvider
    {
        public IEnumerable<IClassificationType> RegisterAll()
        {
            return Array.Empty<IClassificationType>();
        }
    }
}
