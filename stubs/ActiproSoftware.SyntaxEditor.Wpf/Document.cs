// Stand-in for the Actipro text model (not served by any registry): the editor's document over
// the text box's text, its snapshots, readers and languages. There is no lexer, so a reader finds
// no tokens, and a language only keeps its name and services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Indicators;

namespace ActiproSoftware.Text.Implementation
{
    /// <summary>
    /// The document of one editor: its text is the editor's text.
    /// </summary>
    public class EditorDocument : IEditorDocument
    {
        private readonly SyntaxEditor editor;
        private bool isModified;
        private ISyntaxLanguage language;

        public EditorDocument(SyntaxEditor editor)
        {
            this.editor = editor;
        }

        public bool IsReadOnly
        {
            get => editor.IsReadOnly;
            set => editor.IsReadOnly = value;
        }

        public bool IsModified
        {
            get => isModified;
            set
            {
                if (isModified == value)
                    return;
                isModified = value;
                editor.OnIsModifiedChanged();
            }
        }

        public ITextSnapshot CurrentSnapshot => new TextSnapshot(this, editor.Text);

        public IndicatorManager IndicatorManager { get; } = new IndicatorManager();

        public int TabSize { get; set; }

        public bool AutoConvertTabsToSpaces { get; set; }

        public ISyntaxLanguage Language
        {
            get => language;
            set
            {
                language = value;
                LanguageChanged?.Invoke(this, new SyntaxLanguageChangedEventArgs(value));
            }
        }

        public event EventHandler<SyntaxLanguageChangedEventArgs> LanguageChanged;
    }

    internal class TextSnapshot : ITextSnapshot
    {
        private readonly string text;

        public TextSnapshot(ITextDocument document, string text)
        {
            Document = document;
            this.text = text ?? string.Empty;
            Lines = this.text.Split('\n').Select(line => line.TrimEnd('\r')).ToList();
        }

        public ITextDocument Document { get; }

        public IList<string> Lines { get; }

        public int PositionToOffset(TextPosition position)
        {
            if (position.Line < 0 || position.Line >= Lines.Count)
                throw new ArgumentOutOfRangeException(nameof(position));
            int offset = 0;
            for (int line = 0; line < position.Line; line++)
                offset = text.IndexOf('\n', offset) + 1;
            return offset + Math.Min(position.Character, Lines[position.Line].Length);
        }

        public TextPosition OffsetToPosition(int offset)
        {
            var before = text.Substring(0, Math.Min(offset, text.Length));
            int line = before.Count(character => character == '\n');
            return new TextPosition(line, before.Length - (before.LastIndexOf('\n') + 1));
        }
    }

    /// <summary>
    /// A reader with no lexer: it finds no tokens.
    /// </summary>
    internal class TextSnapshotReader : ITextSnapshotReader
    {
        public int Offset { get; set; }

        public string TokenText => string.Empty;

        public IToken ReadToken() => null;

        public IToken ReadTokenReverse() => null;

        public bool ReadCharacterReverseThrough(char character) => false;
    }

    /// <summary>
    /// A language: its name, its services and its lexer.
    /// </summary>
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly DynamicLexer lexer = new DynamicLexer();

        public SyntaxLanguage(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public void RegisterService<T>(T service)
        {
            services[typeof(T)] = service;
        }

        public ILexer GetLexer()
        {
            return lexer;
        }
    }

    /// <summary>
    /// Reads a language definition file; the language is named after the file.
    /// </summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        public SyntaxLanguage LoadFromFile(string path)
        {
            File.ReadAllText(path);
            return new SyntaxLanguage(Path.GetFileNameWithoutExtension(path));
        }
    }

    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key, string description)
        {
            Key = key;
        }

        public string Key { get; }
    }
}

namespace ActiproSoftware.Text.Languages.JavaScript.Implementation
{
    public class JavaScriptSyntaxLanguage : ActiproSoftware.Text.Implementation.SyntaxLanguage
    {
        public JavaScriptSyntaxLanguage() : base("JavaScript")
        {
        }
    }
}

namespace ActiproSoftware.Text.Languages.Xml.Implementation
{
    public class XmlSyntaxLanguage : ActiproSoftware.Text.Implementation.SyntaxLanguage
    {
        public XmlSyntaxLanguage() : base("XML")
        {
        }
    }
}
