/*
 * Declares five parameters for a ranged load: an Int32 session, Int64 start and end times, and
 * Int32 counts for extra earlier samples and the maximum number of samples. It also gives
 * zero-based column positions and access to the inherited connection.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class ViewConverter : FormQueue
    {
        public SqliteParameter SessionParam { get; set; }
        public SqliteParameter StartTimeParam { get; set; }
        public SqliteParameter EndTimeParam { get; set; }
        public SqliteParameter ExtraSamplesBeforeParam { get; set; }
        public SqliteParameter MaxSamplesToLoad { get; set; }

        /// <summary>
        /// The column positions are zero-based, so FirstColumn is 0 and FourthColumn is 3.
        /// </summary>
        public const int FirstColumn = 0;
        public const int SecondColumn = 1;
        public const int ThirdColumn = 2;
        public const int FourthColumn = 3;

        private bool isPrepared;

        /// <summary>
        /// Reads and writes the inherited connection field directly, so a new value takes effect
        /// for this command's later use of connection.
        /// </summary>
        public SqliteConnection SearchBookmark { get => connection; set => connection = value; }

        protected override string QuoteDrive => ViewTree.PublishGroup(32474);
        protected override string PublishGroup => ViewTree.PublishGroup(33982);

        protected override void NavigateControl()
        {
            // The session key matches the ones AspectEventArgs and AspectLoader use, not the one
            // ToolbarTable and ViewManager use.
            SessionParam = FindAssistant(ViewTree.PublishGroup(29453), DbType.Int32);
            StartTimeParam = FindAssistant(ViewTree.PublishGroup(35398), DbType.Int64);
            EndTimeParam = FindAssistant(ViewTree.PublishGroup(35419), DbType.Int64);
            ExtraSamplesBeforeParam = FindAssistant(ViewTree.PublishGroup(35436), DbType.Int32);
            MaxSamplesToLoad = FindAssistant(ViewTree.PublishGroup(35473), DbType.Int32);
        }
    }
}
