using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    /// <summary>
    /// The header above a window's time graphs: the captions of their two axes.
    /// </summary>
    public class AssistantQueue : UserControl
    {
        public AssistantQueue()
        {
            var captions = new DockPanel { LastChildFill = false };
            var latency = new TextBlock { Text = LocalizationResources.Strings.TimeGraphLatencyAxisLabel };
            var packetLoss = new TextBlock { Text = LocalizationResources.Strings.TimeGraphPacketLabelRightMargin };
            DockPanel.SetDock(latency, Dock.Left);
            DockPanel.SetDock(packetLoss, Dock.Right);
            captions.Children.Add(latency);
            captions.Children.Add(packetLoss);
            Content = captions;
        }
    }
}
