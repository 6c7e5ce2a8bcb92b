using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using IxdaRex.WPF;

namespace IxdaRex
{
    /// <summary>
    /// Owns the tray icon and its menu. The icon stays hidden until the attention indicators or a
    /// balloon need it, and it switches between the active and alert images by the pending error
    /// count.
    /// </summary>
    public class OptionsInvoker : IDisposable
    {
        private ContextMenuStrip _ContextMenu;
        private ToolStripMenuItem menuItemShowHide;
        private bool isAlert;
        private Icon iconActive;
        private Icon iconAlert;
        private int activeErrorCount;

        public NotifyIcon NotifyIcon { get; private set; }

        public OptionsInvoker()
        {
            NotifyIcon = new NotifyIcon();
            NotifyIcon.Visible = true;

            // Handle user clicking the tray icon.
            NotifyIcon.Click += OnClick;
            NotifyIcon.DoubleClick += IconDoubleClicked;

            // Load the icons
            using (var stream = EmbeddedHelper.GetStreamFromResource(MemoryConverter.PublishGroup(31201), true))
                iconActive = new Icon(stream);

            Stream alertStream = EmbeddedHelper.GetStreamFromResource(MemoryConverter.PublishGroup(31246), true);
            // The stream is disposed even if the Icon constructor throws, the same as the using
            // block above.
            try { iconAlert = new Icon(alertStream); } finally { if (alertStream != null) ((IDisposable)alertStream).Dispose(); }
            NotifyIcon.Icon = iconActive;
            // DefaultItem draws this entry in bold. The Popup handler rewrites its text each time
            // the menu opens.
            menuItemShowHide = new ToolStripMenuItem(MemoryConverter.PublishGroup(31184)) { Font = new Font(System.Drawing.SystemFonts.MenuFont, System.Drawing.FontStyle.Bold) };
            menuItemShowHide.Click += OnShowHide;
            var iconManager = new ToolStripMenuItem(MemoryConverter.PublishGroup(5529));
            iconManager.Click += OnExit;

            ContextMenu = new ContextMenuStrip();
            ContextMenu.Items.Add(menuItemShowHide);
            // This adds a plain text entry with no click handler.
            ContextMenu.Items.Add(MemoryConverter.PublishGroup(9312));
            var num = ContextMenu.Items.Add(iconManager);
            ContextMenu.Opening += OnContextMenuPopup;
            NotifyIcon.ContextMenuStrip = ContextMenu;

            // Closing or clicking a balloon recomputes the indicators. An icon that was made
            // visible only for the balloon is then hidden again when nothing else needs it.
            NotifyIcon.BalloonTipClosed += NotifyIcon_BalloonTipClosed;
            NotifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClosed;

            // Default to hidden, it will be activated by the application controller
            NotifyIcon.Visible = false;
        }
        
        public ContextMenuStrip ContextMenu
        {
            get { return _ContextMenu; }
            private set { _ContextMenu = value; }
        }

        private bool IsTrayIconVisible
        {
            get { return NotifyIcon.Visible; }
            set
            {
                if (NotifyIcon.Visible != value)
                    NotifyIcon.Visible = value;
            }
        }

        private bool IsAlertIconShown
        {
            get { return isAlert; }
            set
            {
                // The tray image is reassigned only when the state actually changes.
                if (isAlert != value)
                {
                    isAlert = value;
                    NotifyIcon.Icon = IsAlertIconShown
                            ? iconAlert
                            : iconActive;
                }
            }
        }

        private bool navigateControl;

        public bool NavigateControl
        {
            get { return navigateControl; }
            set
            {
                // The indicators are recomputed on every set, even when the value is unchanged.
                navigateControl = value;
                UpdateAttentionIndicators();
            }
        }

        private void NotifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            UpdateAttentionIndicators();
        }

        /// <summary>
        /// An error has ocurred which requires the user's attention.
        /// </summary>
        public void FindXmlFile()
        {
            // Each call should be paired with one DisableDatabase call. For example, two errors
            // raised and one cleared leaves a count of 1, so the alert image is still shown.
            activeErrorCount++;

            UpdateAttentionIndicators();
        }

        /// <summary>
        /// The error which previously required user attention has been resolved. Clear the 
        /// special indicators once all errors are cleared.
        /// </summary>
        public void DisableDatabase()
        {
            activeErrorCount--;

            UpdateAttentionIndicators();
        }

        /// <summary>
        /// Determine the correct "Attention Indicators" to show based on the settings
        /// and whether there are currently any errors which require attention.
        /// </summary>
        private void UpdateAttentionIndicators()
        {
            // The icon is visible while NavigateControl is set or any error is pending. The alert
            // image is used only when errors are pending, so with NavigateControl true and a count
            // of 0 the active image shows.
            if (NavigateControl || activeErrorCount > 0)
            {
                IsAlertIconShown = (activeErrorCount > 0);
                IsTrayIconVisible = true;
            }
            else
            {
                // The icon is hidden first, then the image is reset, so the next time it appears
                // it starts from the active image.
                IsTrayIconVisible = false;

                // Reset to default icon in case this is the last error which was cleared
                IsAlertIconShown = (activeErrorCount > 0);
            }
        }

        /// <summary>
        /// To display an alert on the taskbar icon, the application controller 
        /// will call this method with the information string to show.
        /// </summary>
        /// <param name="balloonTitle"></param>
        /// <param name="balloonMessage"></param>
        public void QuoteBookmark(string balloonTitle, string balloonMessage, bool rootNode)
        {
            // The icon is forced visible so the balloon has something to attach to. It stays
            // visible until a balloon close or click recomputes the indicators.
            IsAlertIconShown = (rootNode || activeErrorCount > 0);
            IsTrayIconVisible = true;
            NotifyIcon.BalloonTipTitle = balloonTitle;
            NotifyIcon.BalloonTipText = balloonMessage;
            NotifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            // This is 9000 ms.
            NotifyIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(9.0).TotalMilliseconds);
        }

        /// <summary>
        /// Hide the main window and remove it from the taskbar.
        /// </summary>
        public void UnregisterPlugin()
        {
            MainWindow.Instance.Hide();
            MainWindow.Instance.ShowInTaskbar = false;
        }

        private void OnShowHide(object sender, EventArgs e)
        {
            // This toggles the window. A visible window is hidden and taken off the taskbar. A
            // hidden one is shown, put back on the taskbar and raised.
            if (MainWindow.Instance.IsVisible)
                UnregisterPlugin();
            else
            {
                MainWindow.Instance.Show();
                MainWindow.Instance.ShowInTaskbar = true;

                BringToForeground();
            }
        }
        
        /// <summary>
        /// When the user chooses Exit from the tray icon menu, the application is shut down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void OnExit(object sender, EventArgs args)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void OnContextMenuPopup(object sender, EventArgs args)
        {
            ToolStripMenuItem menuItemShowHideTemp = this.menuItemShowHide;
            string text;
            // A visible window keeps the text the item was created with. A hidden one gets the
            // alternate text.
            if (!MainWindow.Instance.IsVisible)
            {
                text = MemoryConverter.PublishGroup(31169);
            }
            else
                text = MemoryConverter.PublishGroup(31184);
            menuItemShowHideTemp.Text = text;
        }

        private void IconDoubleClicked(object sender, EventArgs e)
        {
            // A double-click behaves like choosing the menu's default item.
            OnShowHide(null, EventArgs.Empty);
        }


        private void BringToForeground()
        {
            // The window is restored from minimized first, so that Activate shows it.
            if (MainWindow.Instance.WindowState == WindowState.Minimized)
                MainWindow.Instance.WindowState = WindowState.Normal;
            MainWindow.Instance.Activate();
            // Turning Topmost on and then off raises the window above others without leaving it
            // pinned on top.
            MainWindow.Instance.Topmost = true;
            MainWindow.Instance.Topmost = false;
            bool num = MainWindow.Instance.Focus();
        }

        private void OnClick(object sender, EventArgs e)
        {
            // A single click only raises a window that is already visible. It never shows a hidden
            // one.
            if (MainWindow.Instance.IsVisible)
            {
                BringToForeground();
            }
        }

        public void Dispose()
        {
            NotifyIcon notifyIcon = this.NotifyIcon;
            if (notifyIcon == null)
                return;
            notifyIcon.Dispose();
        }

        ~OptionsInvoker()
        {
            Dispose();
        }
    }
}
