/*
 * Column that shows the row's Name and needs no stats. It starts visible at width 175, and sorting
 * is not overridden here.
 */
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;
using MetaUI;
using NGraphics;

namespace CoreLib
{
    public class NetworkTree: NumericColumn
    {
        public const string DNSNameName = "DNSName";

        public NetworkTree()
        {
            Name = ViewTree.PublishGroup(1977);
            Caption = ViewTree.PublishGroup(2339);
            MenuCaption = ViewTree.PublishGroup(70095);
            Hint = ViewTree.PublishGroup(70114);
            CanChangeVisible = true;
            SizeAbility = 1.5f;

            Visible = true;
            NavigateControl = 175f;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            // A null row gives empty text; otherwise Name is returned as it is.
            if (colorInstance != null)
            {
                return colorInstance.Name;
            }

            return string.Empty;
        }
    }
}
