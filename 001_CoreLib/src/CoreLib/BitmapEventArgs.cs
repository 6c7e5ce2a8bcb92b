/*
 * Column that shows the row's ConfigName as text. Its Name and its single needed stat share the
 * same ViewTree.PublishGroup key, and it starts visible at width 120.
 */
using Utils;
using NGraphics;
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    public class BitmapEventArgs : NumericColumn
    {
        public const string ParameterName = "ConfigName";

        public BitmapEventArgs()
        {
            Name = ViewTree.PublishGroup(3524);
            Caption = ViewTree.PublishGroup(68443);
            MenuCaption = ViewTree.PublishGroup(68443);
            Hint = ViewTree.PublishGroup(68458);
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            StatsNeeded = new[] { ViewTree.PublishGroup(3524) };
            Visible = true;
            NavigateControl = 120f;
            GridType = AspectToken.rootNode;
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            // Null rows give empty text; a non-null row returns ConfigName as it is, which may
            // itself be null.
            if (colorInstance == null)
            {
                return string.Empty;
            }

            return colorInstance.ConfigName;
        }
    }
}
