/*
 * Column whose text is the row's Hop number, set up in one of two ways by the AspectToken passed
 * in. AspectToken.nextAddress gives its own caption and hint, two needed stats and width 55, while
 * any other value adds a third stat, uses other texts and sets width 60. Sorting ignores Hop and
 * orders rows by CollectorStatus, then HasTimegraph, then HasAlert.
 */
using System;
using Seldevel;
using Seldevel.Model;
using NGraphics;
using Utils;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
    public class MenuSite: NumericColumn
    {
        public const string HopName = "Hop";

        public MenuSite(AspectToken instance)
        {
            Name = ViewTree.PublishGroup(3978);
            Caption = instance == AspectToken.nextAddress ?
                ViewTree.PublishGroup(3978) :
                ViewTree.PublishGroup(69680);
            MenuCaption = instance == AspectToken.nextAddress ?
                ViewTree.PublishGroup(3978) :
                ViewTree.PublishGroup(69680);
            Hint = instance == AspectToken.nextAddress ?
                ViewTree.PublishGroup(69740) :
                ViewTree.PublishGroup(69693);
            // Users cannot hide this column.
            CanChangeVisible = false;
            SizeAbility = 0f;
            StatsNeeded = instance == AspectToken.nextAddress ?
                new[] { ViewTree.PublishGroup(2003),
                    ViewTree.PublishGroup(69872) }:
                new[] { ViewTree.PublishGroup(2003),
                    ViewTree.PublishGroup(69841),
                    ViewTree.PublishGroup(69872) };
            Visible = true;
            NavigateControl = instance == AspectToken.nextAddress ?
                55 : 60;
        }

        public override string DisplayText(DirectoryStack colorInstance) =>
            (colorInstance?.Hop.ToString() ?? string.Empty);

        /// <summary>
        /// Each later key is compared only on a tie. Nullable.Compare puts null rows first, and for
        /// bool values false sorts before true.
        /// </summary>
        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            int result = Nullable.Compare(x?.CollectorStatus,
                y?.CollectorStatus);
            if (result == 0)
            {
                result = Nullable.Compare(x?.HasTimegraph, y?.HasTimegraph);
            }

            if (result == 0)
            {
                result = Nullable.Compare(x?.HasAlert, y?.HasAlert);
            }

            return result;
        }
    }
}
