/*
 * GroupEventArgs column, visible by default, for one stat whose key also serves as the column
 * Name. Display with up to two decimals and sorting on that stat both come from GroupEventArgs.
 */
using NGraphics;

namespace CoreLib
{
    public class PcitureHelper: GroupEventArgs
    {
        public const string MinimumName = "Minimum";

        public PcitureHelper()
        {
            Name = ViewTree.PublishGroup(68873);
            Caption = ViewTree.PublishGroup(4001);
            MenuCaption = ViewTree.PublishGroup(68888);
            Hint = ViewTree.PublishGroup(68919);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68873) };
            Visible = true;
            NavigateControl = 45f;
        }
    }
}
