/*
 * Column, hidden by default, that shows the row's LostPacketCount and sorts on it; a count of zero
 * or less is shown as blank text rather than a number.
 */
using Seldevel;
using Seldevel.Model;
using NGraphics;
using Seldevel.Settings;
using System;
using Utils;
using MetaUI;

namespace CoreLib
{
    public class FunctionDesigner: NumericColumn
    {
        public const string WarningCountName = "Err";

        public FunctionDesigner()
        {
            Name = ViewTree.PublishGroup(68158);
            Caption = ViewTree.PublishGroup(68158);
            MenuCaption = ViewTree.PublishGroup(68165);
            Hint = ViewTree.PublishGroup(68178);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68257) };
            Visible = false;
            NavigateControl = 45f;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            if (colorInstance != null)
            {
                int errorCount = colorInstance.LostPacketCount;
                // Zero and negative counts fall through to empty text, so only rows with at least
                // one lost packet show a number.
                if (errorCount > 0)
                {
                    return errorCount.ToString();
                }
            }

            return "";
        }

        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            // Blank cells still sort by their count, and a null row sorts before any row.
            return Nullable.Compare(x?.LostPacketCount, y?.LostPacketCount);
        }
    }
}
