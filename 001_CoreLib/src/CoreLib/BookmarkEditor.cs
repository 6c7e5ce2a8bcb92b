/*
 * GroupEventArgs column configured for one stat whose key also serves as the column Name.
 * Formatting with two decimal digits by default, and sorting on that stat, both come from
 * GroupEventArgs.
 */
using NGraphics;

namespace CoreLib
{
    public class BookmarkEditor: GroupEventArgs
    {
        public const string PingName = "Average";

        public BookmarkEditor()
        {
            Name = ViewTree.PublishGroup(2003);
            Caption = ViewTree.PublishGroup(4015);
            MenuCaption = ViewTree.PublishGroup(68715);
            Hint = ViewTree.PublishGroup(68746);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(2003) };
            Visible = true;
            NavigateControl = 45f;
        }
    }
}
