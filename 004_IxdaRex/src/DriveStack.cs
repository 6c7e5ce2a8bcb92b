/*
 * Works with breakpoint indicators in a syntax editor document. PublishGroup searches from a
 * position for the next enabled breakpoint, marks its range as the current statement and returns
 * the offset at the end of that range. When the position is deleted or nothing is found, it clears
 * the current-statement marker and returns a deleted offset. QuoteDrive toggles a breakpoint with
 * the given enabled state at a position.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace IxdaRex
{
    internal static class DriveStack
    {
        public static TextSnapshotOffset PublishGroup(IEditorDocument document, TextSnapshotOffset startPosition)
        {
            if (!startPosition.IsDeleted)
            {
                var options = new TagSearchOptions<BreakpointIndicatorTag>();
                options.Filter = item => item.Tag.IsEnabled;

                var found = document.IndicatorManager.Breakpoints.FindNext(startPosition, options);
                if (found != null)
                {
                    // The found range is translated to the start position's snapshot so the
                    // returned offset and the marker match the text the caller searched.
                    var range = found.VersionRange.Translate(startPosition.Snapshot);
                    var result = new TextSnapshotOffset(range.Snapshot, range.EndOffset);
                    var currentStatementTag = document.IndicatorManager.CurrentStatement.SetInstance(range);

                    return result;
                }
            }

            document.IndicatorManager.CurrentStatement.Clear();
            return TextSnapshotOffset.Deleted;
        }

        public static void QuoteDrive(TextSnapshotOffset startPosition, bool isEnabled)
        {
            var document = startPosition.Snapshot.Document.AsEditorDocument();
            if (document is null)
                return;

            var range = new TextSnapshotRange(startPosition.Snapshot, startPosition.Offset);
            var tag = new BreakpointIndicatorTag();
            tag.IsEnabled = isEnabled;
            var versionRange = document.IndicatorManager.Breakpoints.Toggle(range, tag);
        }
    }
}
