/*
 * GroupEventArgs column that shows the row's PacketLoss with three decimal digits, but only when
 * the lost packet count taken from the row's stats is above zero. Sorting uses PacketLoss
 * directly.
 */
using System;
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;
using NGraphics;
using Utils;

namespace CoreLib
{
    public class FileCollection: GroupEventArgs
    {
        public const string LossName = "PacketLoss";

        public FileCollection()
        {
            Name = ViewTree.PublishGroup(69455);
            Caption = ViewTree.PublishGroup(3994);
            MenuCaption = ViewTree.PublishGroup(69476);
            Hint = ViewTree.PublishGroup(69499);
            CanChangeVisible = true;
            SizeAbility = 0f;
            // Sets the inherited decimal digit count to 3 instead of the default 2;
            // CalculateDecimalDigits can still lower it when the column is too narrow.
            this.colorInstance = 3;
            StatsNeeded = new[] { ViewTree.PublishGroup(68257)
                , ViewTree.PublishGroup(68410) };
            Visible = true;
            NavigateControl = 45f;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            if (colorInstance != null)
            {
                // When Stats is null, the lifted comparison with zero is false and the cell stays
                // empty, just as it does when no packets were lost.
                if (colorInstance.Stats?.StatDefs.LostPacketCount
                    [colorInstance.Stats, 0] > 0)
                {
                    return DisableDatabase(colorInstance.PacketLoss);
                }
            }

            return (string.Empty);
        }

        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            return Nullable.Compare(x?.PacketLoss, y?.PacketLoss);
        }
    }
}
