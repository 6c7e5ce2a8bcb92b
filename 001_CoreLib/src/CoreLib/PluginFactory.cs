/*
 * Column that shows the row's TotalPacketCount and sorts on it, but shows blank text when the row
 * has no host data.
 */
using Seldevel;
using Seldevel.Model;
using NGraphics;
using System;
using Utils;
using Newtonsoft.Json;
using MetaUI;

namespace CoreLib
{
    public class PluginFactory: NumericColumn
    {
        public const string CountName = "Count";

        public PluginFactory()
        {
            Name = ViewTree.PublishGroup(68288);
            Caption = ViewTree.PublishGroup(68288);
            MenuCaption = ViewTree.PublishGroup(68288);
            Hint = ViewTree.PublishGroup(68299);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68410) };
            Visible = true;
            NavigateControl = 50f;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            // GetValueOrDefault(true) makes a null row or a null Host count as empty, so those
            // cases and an empty Host all give blank text. Only rows whose Host reports non-empty
            // show the count.
            if ((colorInstance?.Host?.IsEmpty()).GetValueOrDefault(true))
            {
                return "";
            }

            return colorInstance.TotalPacketCount.ToString();
        }

        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            // Rows with blank text still sort by their count, and a null row sorts first.
            return Nullable.Compare(x?.TotalPacketCount, y?.TotalPacketCount);
        }
    }
}
