/*
 * GroupEventArgs column, hidden by default, for one stat whose key serves as both Name and
 * MenuCaption. Display with up to two decimals and sorting on that stat both come from
 * GroupEventArgs.
 */
using NGraphics;

namespace CoreLib
{
    public class ProjectLoader: GroupEventArgs
    {
        public const string JitterName = "Jitter";

        public ProjectLoader()
        {
            Name = ViewTree.PublishGroup(68010);
            Caption = ViewTree.PublishGroup(69363);
            MenuCaption = ViewTree.PublishGroup(68010);
            Hint = ViewTree.PublishGroup(69372);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68010) };
            Visible = false;
            NavigateControl = 45f;
        }
    }
}
