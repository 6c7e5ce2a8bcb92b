// Stand-in for the Actipro SyntaxEditor (not served by any registry): a plain text box under the
// editor's names, with its document, view, caret and events as the program's script tools use
// them. There is no highlighting and no lexer: a reader finds no tokens, so no completion list is
// offered.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    public class SyntaxEditor : TextBox
    {
        public SyntaxEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            Document = new EditorDocument(this);
            ActiveView = new EditorView(this);
            TextChanged += OnTextChanged;
            SelectionChanged += (sender, e) => ViewSelectionChanged?.Invoke(this, new EditorViewSelectionEventArgs());
        }

        public EditorDocument Document { get; }

        public IEditorView ActiveView { get; }

        public EditorCaret Caret => new EditorCaret(Document.CurrentSnapshot.OffsetToPosition(CaretIndex));

        public event EventHandler<EditorSnapshotChangedEventArgs> DocumentTextChanged;

        public event EventHandler<EditorViewSelectionEventArgs> ViewSelectionChanged;

        public event RoutedEventHandler DocumentIsModifiedChanged;

        internal void OnIsModifiedChanged()
        {
            DocumentIsModifiedChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Document.IsModified = true;
            foreach (var change in e.Changes)
                DocumentTextChanged?.Invoke(this, new EditorSnapshotChangedEventArgs(Text.Substring(change.Offset, change.AddedLength)));
        }
    }

    public class EditorCaret
    {
        public EditorCaret(TextPosition position)
        {
            Position = position;
        }

        public TextPosition Position { get; }
    }

    /// <summary>
    /// A view of an editor's document.
    /// </summary>
    public interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }

        ITextSnapshot CurrentSnapshot { get; }

        ITextSnapshotReader GetReader();
    }

    internal class EditorView : IEditorView
    {
        public EditorView(SyntaxEditor editor)
        {
            SyntaxEditor = editor;
        }

        public SyntaxEditor SyntaxEditor { get; }

        public ITextSnapshot CurrentSnapshot => SyntaxEditor.Document.CurrentSnapshot;

        public ITextSnapshotReader GetReader()
        {
            return new TextSnapshotReader { Offset = SyntaxEditor.CaretIndex };
        }
    }

    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public EditorSnapshotChangedEventArgs(string typedText)
        {
            TypedText = typedText;
        }

        /// <summary>
        /// The text the change inserted.
        /// </summary>
        public string TypedText { get; }
    }

    public class EditorViewSelectionEventArgs : EventArgs
    {
    }

    public static class EditorCommands
    {
        public static readonly RoutedCommand RequestIntelliPromptAutoComplete = new RoutedCommand(nameof(RequestIntelliPromptAutoComplete), typeof(EditorCommands));
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Primitives
{
    /// <summary>
    /// The find panel of an editor: a plain control that knows its editor.
    /// </summary>
    public class EditorSearchView : Control
    {
        public SyntaxEditor SyntaxEditor { get; set; }
    }
}
