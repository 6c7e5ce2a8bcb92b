/*
 * Hosts a scripted alert page inside the ScrollHost scroll viewer and serves as that page's alert
 * panel. NavigateControl shows the viewer and waits in a nested dispatcher loop until Close hides
 * it and ends the loop. Size and screen-position queries come from the scroll viewer, Refresh goes
 * to the page, and focus checks go to the parent panel.
 */
using IxdaRex.WPF;
using ScreenService;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Seldevel.Controller;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for TemplateList.xaml
    /// </summary>
    public partial class TemplateList : UserControl, IAlertPanel
    {
        DispatcherFrame _frame;
        private ServerConnection serverComponent;
        private AlertScriptedPage _metaCtrl;
        private IAlertPanel _parentPanel;

        public TemplateList(IScreenService screen, IAlertPanel ParentPanel)
        {
            InitializeComponent();

            this.ParentPanel = ParentPanel;

            // Must follow InitializeComponent, because ControlProxy reads the ScrollHost element
            // created there.
            this.MetaCtrl = new AlertScriptedPage(screen, this.ControlProxy, this, true);
        }

        public void NavigateControl()
        {
            _frame = new DispatcherFrame();
            ControlProxy.Visibility = Visibility.Visible;
            // PushFrame returns only after Close sets Continue to false, so the caller waits like
            // a modal dialog while input keeps being processed.
            Dispatcher.PushFrame(_frame);
        }

        public void Close()
        {
            ControlProxy.Visibility = Visibility.Hidden;

            // The null check lets Close run safely when no frame was pushed or when it is called
            // twice.
            if (_frame != null)
            {
                _frame.Continue = false;
                _frame = null;
            }
        }

        public AlertScriptedPage MetaCtrl
        {
            get { return _metaCtrl; }
            private set { _metaCtrl = value; }
        }

        public IAlertPanel ParentPanel
        {
            get { return _parentPanel; }
            private set { this._parentPanel = value; }
        }

        public ScrollViewer ControlProxy
        {
            get { return this.ScrollHost; }
        }

        /// <summary>
        /// These explicit members report the scroll viewer's size, not the user control's.
        /// </summary>
        double IAlertPanel.Width
        {
            get { return this.ControlProxy.Width; }
        }

        double IAlertPanel.Height
        {
            get { return this.ControlProxy.Height; }
        }

        double IAlertPanel.ActualWidth
        {
            get { return this.ControlProxy.ActualWidth; }
        }

        double IAlertPanel.ActualHeight
        {
            get { return this.ControlProxy.ActualHeight; }
        }

        Point IAlertPanel.PointToScreen(Point point)
        {
            return this.ControlProxy.PointToScreen(point);
        }

        public void SetOverlay(object setOverlayObject)
        {
        }

        public void Refresh()
        {
             MetaCtrl.RefreshPage();
        }

        public void ValidateFocus()
        {
            ParentPanel.ValidateFocus();
        }
    }
}
