/*
 * Column, hidden by default, that shows the row's RouteLength as text; sorting is not overridden
 * here.
 */
using Seldevel;
using Seldevel.Model;
using NGraphics;
using Utils;
using MetaUI;

namespace CoreLib
{
    public class FunctionDictionary: NumericColumn
    {
        public const string RouteLengthName = "RouteLength";

        public FunctionDictionary()
        {
            Name = ViewTree.PublishGroup(68115);
            Caption = ViewTree.PublishGroup(69590);
            MenuCaption = ViewTree.PublishGroup(69590);
            GridType = AspectToken.rootNode;
            Hint = ViewTree.PublishGroup(69599);
            CanChangeVisible = true;
            SizeAbility = 0f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68115) };
            Visible = false;
            NavigateControl = 40f;
        }

        /// <summary>
        /// A null row makes the whole expression null, which the ?? operator turns into an empty
        /// string.
        /// </summary>
        public override string DisplayText(DirectoryStack colorInstance) =>
            (colorInstance?.RouteLength.ToString() ?? string.Empty);
    }
}
