/*
 * Column that shows each row's IPString but sorts on the numeric IPInt, so the order follows the
 * integer value rather than the text.
 */
using System;
using System.Numerics;
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;
using NGraphics;
using Utils;
using MetaUI;

namespace CoreLib
{
    public class DriveSerializer: NumericColumn
    {
        public const string IPName = "IP";

        public DriveSerializer()
        {
            Name = ViewTree.PublishGroup(3519);
            Caption = ViewTree.PublishGroup(3519);
            MenuCaption = ViewTree.PublishGroup(69899);
            Hint = ViewTree.PublishGroup(69920);
            CanChangeVisible = true;
            SizeAbility = 1f;

            Visible = true;
            NavigateControl = 135f;
        }

        /// <summary>
        /// A null row yields null rather than an empty string.
        /// </summary>
        public override string DisplayText(DirectoryStack colorInstance) =>
            (colorInstance?.IPString);

        /// <summary>
        /// Nullable.Compare puts a null row before any row that has a value.
        /// </summary>
        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            return Nullable.Compare(x?.IPInt, y?.IPInt);
        }
    }
}
