/*
 * Column that shows each row's SentinelName, or a fixed fallback text from ViewTree.PublishGroup
 * when that name is empty. It needs one stat and is visible by default at width 50.
 */
using Utils;
using NGraphics;
using Seldevel;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    /// <summary>
    /// Column to show the name of the brower agent.
    /// </summary>
    public class AspectOptions : NumericColumn
    {
        public const string AgentName = "Agent";

        public const string LocalhostName = ("Local Machine");

        public AspectOptions()
        {
            Name = ViewTree.PublishGroup(68558);
            Caption = ViewTree.PublishGroup(68558);
            MenuCaption = ViewTree.PublishGroup(68558);
            Hint = ViewTree.PublishGroup(68569);
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            StatsNeeded = new[] { ViewTree.PublishGroup(68690) };
            Visible = true;
            NavigateControl = 50f;
            GridType = AspectToken.rootNode;
        }

        /// <summary>
        /// Format value.
        /// </summary>
        public override string DisplayText(DirectoryStack colorInstance)
        {
            // A null row yields empty text, while a row with a null or empty SentinelName yields
            // the fallback text, so the cell is blank only when there is no row.
            if (colorInstance != null)
            {
                if (!string.IsNullOrEmpty(colorInstance.SentinelName))
                {
                    return colorInstance.SentinelName;
                }

                return ViewTree.PublishGroup(68531);
            }

            return string.Empty;
        }
    }
}
