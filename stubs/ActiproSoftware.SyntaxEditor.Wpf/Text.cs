// Stand-in for the Actipro text model (not served by any registry): documents, snapshots,
// offsets and ranges as the program's script tools use them, and the breakpoint and
// current-statement indicators of a document, kept in memory. Written from the program's calls;
// there is one version of each document, so translating a range between snapshots keeps it.
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Indicators;

namespace ActiproSoftware.Text
{
    public interface ITextDocument
    {
        bool IsReadOnly { get; set; }

        bool IsModified { get; set; }

        ITextSnapshot CurrentSnapshot { get; }
    }

    /// <summary>
    /// A version of a document's text.
    /// </summary>
    public interface ITextSnapshot
    {
        ITextDocument Document { get; }

        /// <summary>
        /// The text's lines, without their line ends.
        /// </summary>
        IList<string> Lines { get; }

        int PositionToOffset(TextPosition position);

        TextPosition OffsetToPosition(int offset);
    }

    /// <summary>
    /// A line and a character in it, both from zero.
    /// </summary>
    public struct TextPosition
    {
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }

        public int DisplayLine => Line + 1;

        public int DisplayCharacter => Character + 1;
    }

    /// <summary>
    /// Reads a snapshot token by token from an offset.
    /// </summary>
    public interface ITextSnapshotReader
    {
        int Offset { get; set; }

        string TokenText { get; }

        ActiproSoftware.Text.Lexing.IToken ReadToken();

        ActiproSoftware.Text.Lexing.IToken ReadTokenReverse();

        bool ReadCharacterReverseThrough(char character);
    }

    public interface IClassificationType
    {
        string Key { get; }
    }

    public interface ISyntaxLanguage
    {
        string Key { get; }

        void RegisterService<T>(T service);
    }

    public class SyntaxLanguageChangedEventArgs : EventArgs
    {
        public SyntaxLanguageChangedEventArgs(ISyntaxLanguage newLanguage)
        {
            NewLanguage = newLanguage;
        }

        public ISyntaxLanguage NewLanguage { get; }
    }

    /// <summary>
    /// The document an editor shows, with its indicators.
    /// </summary>
    public interface IEditorDocument : ITextDocument
    {
        IndicatorManager IndicatorManager { get; }
    }

    public static class TextDocumentExtensions
    {
        /// <summary>
        /// The document as an editor document; null for text outside an editor.
        /// </summary>
        public static IEditorDocument AsEditorDocument(this ITextDocument document)
        {
            return document as IEditorDocument;
        }
    }

    /// <summary>
    /// A position in one snapshot; Deleted is the position that no longer exists.
    /// </summary>
    public struct TextSnapshotOffset
    {
        public static readonly TextSnapshotOffset Deleted = new TextSnapshotOffset { IsDeleted = true };

        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
            IsDeleted = false;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public int Offset { get; private set; }

        public bool IsDeleted { get; private set; }
    }

    /// <summary>
    /// A range of text offsets.
    /// </summary>
    public struct TextRange
    {
        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }
    }

    /// <summary>
    /// A range of text offsets in one snapshot.
    /// </summary>
    public struct TextSnapshotRange
    {
        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
        {
            Snapshot = snapshot;
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        /// <summary>
        /// The range of the one character at the offset.
        /// </summary>
        public TextSnapshotRange(ITextSnapshot snapshot, int offset) : this(snapshot, offset, offset + 1)
        {
        }

        public TextSnapshotRange(TextSnapshotOffset offset) : this(offset.Snapshot, offset.Offset)
        {
        }

        public ITextSnapshot Snapshot { get; }

        public int StartOffset { get; }

        public int EndOffset { get; }

        public TextRange TextRange => new TextRange(StartOffset, EndOffset);

        public static explicit operator TextRange(TextSnapshotRange range)
        {
            return range.TextRange;
        }
    }

    /// <summary>
    /// A range kept across the document's versions.
    /// </summary>
    public class TextVersionRange
    {
        private readonly TextSnapshotRange range;

        public TextVersionRange(TextSnapshotRange range)
        {
            this.range = range;
        }

        public TextSnapshotRange Translate(ITextSnapshot snapshot)
        {
            return new TextSnapshotRange(snapshot, range.StartOffset, range.EndOffset);
        }
    }
}

namespace ActiproSoftware.Text.Tagging
{
    /// <summary>
    /// A tag on a range of a document.
    /// </summary>
    public class TagVersionRange<T>
    {
        public TagVersionRange(TextVersionRange versionRange, T tag)
        {
            VersionRange = versionRange;
            Tag = tag;
        }

        public TextVersionRange VersionRange { get; }

        public T Tag { get; }

        internal int Offset;
    }

    public class TagSearchOptions<T>
    {
        /// <summary>
        /// Which tags a search may find; null finds any.
        /// </summary>
        public Func<TagVersionRange<T>, bool> Filter { get; set; }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    public class BreakpointIndicatorTag
    {
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// What puts breakpoint tags on a document.
    /// </summary>
    public class BreakpointIndicatorTagger
    {
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Indicators
{
    /// <summary>
    /// The indicators of a document.
    /// </summary>
    public class IndicatorManager
    {
        public TextRangeIndicatorManager<BreakpointIndicatorTagger, BreakpointIndicatorTag> Breakpoints { get; } = new TextRangeIndicatorManager<BreakpointIndicatorTagger, BreakpointIndicatorTag>();

        public CurrentStatementIndicator CurrentStatement { get; } = new CurrentStatementIndicator();
    }

    public interface ITextRangeIndicatorManager<TTagger, TTag>
    {
        IEnumerable<TagVersionRange<TTag>> GetInstances(TextSnapshotRange range);
    }

    /// <summary>
    /// Tags on offsets of a document, at most one per offset, in offset order.
    /// </summary>
    public class TextRangeIndicatorManager<TTagger, T> : ITextRangeIndicatorManager<TTagger, T>
    {
        private readonly List<TagVersionRange<T>> tags = new List<TagVersionRange<T>>();

        /// <summary>
        /// The first tag at or after the offset that the options' filter lets through.
        /// </summary>
        public TagVersionRange<T> FindNext(TextSnapshotOffset offset, TagSearchOptions<T> options)
        {
            return tags.OrderBy(tag => tag.Offset)
                .FirstOrDefault(tag => tag.Offset >= offset.Offset && (options?.Filter == null || options.Filter(tag)));
        }

        /// <summary>
        /// The tags within the range.
        /// </summary>
        public IEnumerable<TagVersionRange<T>> GetInstances(TextSnapshotRange range)
        {
            return tags.Where(tag => tag.Offset >= range.StartOffset && tag.Offset < range.EndOffset).ToList();
        }

        /// <summary>
        /// Removes the tag at the range's start, or adds the given one there; returns the added
        /// tag's range, or null when one was removed.
        /// </summary>
        public TextVersionRange Toggle(TextSnapshotRange range, T tag)
        {
            var existing = tags.FirstOrDefault(known => known.Offset == range.StartOffset);
            if (existing != null)
            {
                tags.Remove(existing);
                return null;
            }
            var added = new TagVersionRange<T>(new TextVersionRange(range), tag) { Offset = range.StartOffset };
            tags.Add(added);
            return added.VersionRange;
        }
    }

    /// <summary>
    /// The statement a debugger stands on, if any.
    /// </summary>
    public class CurrentStatementIndicator
    {
        public TextSnapshotRange? Range { get; private set; }

        public TextSnapshotRange SetInstance(TextSnapshotRange range)
        {
            Range = range;
            return range;
        }

        public void Clear()
        {
            Range = null;
        }
    }
}
