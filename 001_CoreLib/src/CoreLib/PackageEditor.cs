/*
 * GroupEventArgs column, hidden by default, for one stat whose key also serves as the column Name.
 * Display with up to two decimals and sorting on that stat both come from GroupEventArgs.
 */
using NGraphics;

namespace CoreLib
{
    public class PackageEditor: GroupEventArgs
    {
        public const string MaximumName = "Maximum";

        public PackageEditor()
        {
            Name = ViewTree.PublishGroup(69032);
            Caption = ViewTree.PublishGroup(4008);
            MenuCaption = ViewTree.PublishGroup(69047);
            Hint = ViewTree.PublishGroup(69078);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(69032) };
            Visible = false;
            NavigateControl = 45f;
        }
    }
}
