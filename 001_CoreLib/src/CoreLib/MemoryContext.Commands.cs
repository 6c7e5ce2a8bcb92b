using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    // The prepared commands of the legacy sessions file (MemoryContext). Each one's query text is
    // one of the program's hidden strings and is absent here, so the commands are made with an
    // empty text; those that take a list have it placed into their text.
    public partial class MemoryContext
    {
        internal class TextFileSerializer : FormQueue
        {
            public SqliteParameter SessionID { get; set; }

            protected override string PublishGroup => string.Empty;

            protected override void NavigateControl()
            {
                SessionID = FindAssistant("$SessionID", DbType.String);
            }
        }

        /// <summary>
        /// A command on one session's rows.
        /// </summary>
        internal abstract class SessionCommand : FormQueue
        {
            public SqliteParameter SessionDbID { get; set; }

            protected override string PublishGroup => string.Empty;

            protected override void NavigateControl()
            {
                SessionDbID = FindAssistant("$SessionDbID", DbType.Int32);
            }
        }

        /// <summary>
        /// A command on one session's rows of a time range.
        /// </summary>
        internal abstract class RangeCommand : SessionCommand
        {
            public SqliteParameter StartTime { get; set; }
            public SqliteParameter EndTime { get; set; }

            protected override void NavigateControl()
            {
                base.NavigateControl();
                StartTime = FindAssistant("$StartTime", DbType.Int64);
                EndTime = FindAssistant("$EndTime", DbType.Int64);
            }
        }

        internal class DockingPaneDictionary : RangeCommand
        {
        }

        internal class StubEventArgs : RangeCommand
        {
        }

        internal class EditorContext : SessionCommand
        {
        }

        internal class IconSerializer : FormQueue
        {
            protected override string PublishGroup => string.Empty;

            protected override void NavigateControl()
            {
            }
        }

        internal class ProjectHelper : RangeCommand
        {
        }

        internal class SolutionManager : RangeCommand
        {
        }

        internal class PartitionTree : SessionCommand
        {
        }

        internal class BookmarkSet : SessionCommand
        {
        }

        internal class Context : SessionCommand
        {
        }

        /// <summary>
        /// A command that takes a list, placed into its text.
        /// </summary>
        internal abstract class ListCommand : FormQueue
        {
            public string IncreasePlugin { set => command.CommandText = string.Format(PublishGroup, value); }

            protected override string PublishGroup => string.Empty;

            protected override void NavigateControl()
            {
            }
        }

        internal class AspectCollection : ListCommand
        {
        }

        internal class ActionDesigner : ListCommand
        {
        }

        internal class SymbolService : ListCommand
        {
        }

        internal class Function : ListCommand
        {
        }

        internal class AssemblyAttribute : ListCommand
        {
        }

        internal class FileStream : ListCommand
        {
        }
    }
}
