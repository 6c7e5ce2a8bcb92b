/*
 * Column that gathers five stats for a per-row cell but produces no text of its own here. Its
 * Compare treats every pair of rows as equal, so sorting by it imposes no order.
 */
using Seldevel;
using Seldevel.Model;
using NGraphics;
using MetaUI;

namespace CoreLib
{
    /// <summary>
    /// Gives a visualization of the current connections status in real time
    /// </summary>
    public class MenuLoader: ColumnDef
    {
        public const string GraphName = "Graph";

        public MenuLoader()
        {
            Name = ViewTree.PublishGroup(1992);
            Caption = ViewTree.PublishGroup(69975);
            MenuCaption = ViewTree.PublishGroup(69975);
            Hint = ViewTree.PublishGroup(70002);
            CanChangeVisible = true;
            SizeAbility = 1.5f;

            StatsNeeded = new[] {
                ViewTree.PublishGroup(69340),
                ViewTree.PublishGroup(68873),
                ViewTree.PublishGroup(69032),
                ViewTree.PublishGroup(2003),
                ViewTree.PublishGroup(68257),
            };
            Visible = true;
            NavigateControl = 150f;
        }

        /// <summary>
        /// Returning 0 for all rows leaves the relative order of rows to the sort algorithm.
        /// </summary>
        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            return 0;
        }
    }
}
