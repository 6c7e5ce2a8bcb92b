/*
 * GroupEventArgs column that shows the row's LastLatency, with a special text for NaN and blank
 * text for negative values. Sorting is inherited and so uses the first needed stat rather than
 * LastLatency.
 */
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using NGraphics;
using Utils;

namespace CoreLib
{
    public class GroupEditor: GroupEventArgs
    {
        public const string CurrentName = "Current";

        public GroupEditor()
        {
            Name = ViewTree.PublishGroup(2018);
            Caption = ViewTree.PublishGroup(69191);
            MenuCaption = ViewTree.PublishGroup(69198);
            Hint = ViewTree.PublishGroup(69229);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(69340) };
            Visible = true;
            NavigateControl = 45f;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            if (colorInstance == null)
            {
                return "";
            }

            // NaN is checked first because NaN < 0 is false; otherwise NaN would reach
            // DisableDatabase, which turns it into empty text.
            if (float.IsNaN(colorInstance.LastLatency))
            {
                return (ViewTree.PublishGroup(5477));
            }

            // Negative latencies are shown as blank.
            if (colorInstance.LastLatency < 0)
            {
                return "";
            }

            return DisableDatabase(colorInstance.LastLatency);
        }
    }
}
