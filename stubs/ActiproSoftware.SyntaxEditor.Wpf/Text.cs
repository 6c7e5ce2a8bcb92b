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
    }

    /// <summary>
    /// A version of a document's text.
    /// </summary>
    public interface ITextSnapshot
    {
        ITextDocument Document { get; }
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
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Indicators
{
    /// <summary>
    /// The indicators of a document.
    /// </summary>
    public class IndicatorManager
    {
        public TextRangeIndicators<BreakpointIndicatorTag> Breakpoints { get; } = new TextRangeIndicators<BreakpointIndicatorTag>();

        public CurrentStatementIndicator CurrentStatement { get; } = new CurrentStatementIndicator();
    }

    /// <summary>
    /// Tags on offsets of a document, at most one per offset, in offset order.
    /// </summary>
    public class TextRangeIndicators<T>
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
