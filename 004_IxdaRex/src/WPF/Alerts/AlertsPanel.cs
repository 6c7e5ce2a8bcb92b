using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CoreLib;
using ScreenService;

namespace IxdaRex.WPF
{
    /// <summary>
    /// The alerts pane of a trace or summary window: the alert pages of the screen service for
    /// the window's hosts, with room for a sub-page over them.
    /// </summary>
    public class AlertsPanel : UserControl, IAlertPanel
    {
        private readonly ScrollViewer host = new ScrollViewer();
        private readonly AspectToken gridType;
        private string defaultPage;
        private string currentPage;

        public AlertsPanel(IScreenService screen, AspectToken gridType)
        {
            this.gridType = gridType;
            Content = host;
            MetaCtrl = new AlertScriptedPage(screen, host, this, false);
        }

        public AlertScriptedPage MetaCtrl { get; }

        /// <summary>
        /// The pane is the outermost panel.
        /// </summary>
        public IAlertPanel ParentPanel => null;

        /// <summary>
        /// Shows the named page; the first page shown is the pane's default page.
        /// </summary>
        public void ShowPage(string page)
        {
            defaultPage = defaultPage ?? page;
            currentPage = page;
            MetaCtrl.ShowPage(page);
        }

        public bool IsOnDefaultPage()
        {
            return currentPage == defaultPage;
        }

        /// <summary>
        /// The hosts the pane edits alerts for: all of the window's and the selected ones, each as
        /// session ID and host ID.
        /// </summary>
        public void SetTargets(IEnumerable<DirectoryStack> all, IEnumerable<DirectoryStack> selected)
        {
            var parameters = (IDictionary<string, object>)MetaCtrl.RequestParams;
            parameters["GridType"] = gridType.ToString();
            parameters["Targets"] = all.Select(row => new { row.Collector?.SessionID, row.Host.HostID }).ToArray();
            parameters["SelectedTargets"] = selected.Select(row => new { row.Collector?.SessionID, row.Host.HostID }).ToArray();
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a sub-page over the pane's page, or the page again when given none.
        /// </summary>
        public void SetOverlay(object overlayWindow)
        {
            Content = overlayWindow ?? host;
        }

        public void Refresh()
        {
            MetaCtrl.RefreshPage();
        }

        public void ValidateFocus()
        {
            Focus();
        }
    }
}
