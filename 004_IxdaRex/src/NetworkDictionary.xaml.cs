/*
 * Shows an update notice as HTML in a window and lets the user pick, from a combo box, whether to
 * download now or when to be told again. The constructor renders the page through a LiteHtmlPanel
 * that uses the embedded stylesheet and a loader pulling images and styles from the main window's
 * screen service. The window opens clicked links through the shell. Pressing OK or closing the
 * window runs ApplyChoice, which records the delay and notify method on the toolbar helper and
 * then calls QuoteDrive. Choosing to download hands DownloadAndRun to the dispatcher, and that
 * path ends by shutting the application down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using IxdaRex.WPF;
 using System.Windows.Controls;
 using System.Windows.Data;
 using System.Windows.Threading;
 using LiteHtmlSharp;
 using LiteHtmlSharp.Wpf;
 
 namespace IxdaRex
 {
     public partial class NetworkDictionary
     {
         #region Static Variables
 
         /// <summary>
         /// Read from the embedded resource once per type and given to every panel this window
         /// creates as its master stylesheet.
         /// </summary>
         private static readonly string MasterCss =
             EmbeddedHelper.GetStringFromResource("IxdaRex.Resources.UpgradeStyle.css", true);
 
         #endregion
         #region Member Variables

        private bool choseDownload;

        #endregion

        #region Public and Protected Members

        /// <summary>
        /// Set only on the download-now path, so after the window closes it shows whether that path
        /// was taken.
        /// </summary>
        public bool ChoseDownload
        {
            get { return choseDownload; }
            set
            {
                choseDownload = value;
            }
        }

        #endregion
        private readonly string downloadUrl;
        private readonly ToolbarHelper toolbar;
        private readonly LiteHtmlPanel htmlPanel;
        private bool choiceMade;

        /// <summary>
        /// Combo box values: 0 and -3 are named here, while -1, -2 and positive day counts appear
        /// as literals in the option list.
        /// </summary>
        private const int NotifyNextRun = 0;
        private const int DownloadNow = -3;
        public NetworkDictionary(string html, string url,
            ToolbarHelper toolbarHelper)
        {
            InitializeComponent();

            Owner = IxdaRex.WPF.MainWindow.Instance;

            // The DeploymentStream instance serves the page's referenced images and styles.
            htmlPanel = new LiteHtmlPanel(htmlScrollViewer, MasterCss, new DeploymentStream(), true);
            htmlPanel.LinkClicked += OnLinkClicked;
            htmlPanel.Container.Render(html);

            downloadUrl = url;
            toolbar = toolbarHelper;

            var delayOptions = new Dictionary<string, int>
            {
                {"Download now", DownloadNow},
                {"Remind me next time", NotifyNextRun},
                {"Never Bug me about this version again", -1},
                {"Not for 1 day", 1},
                {"Not for 2 days", 2},
                {"Not for 7 days", 7},
                {"Not for 14 days", 14},
                {"Not for 30 days", 30},
                {"Skip this version", -2},
            };
            
            delayComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding 
                {Source = delayOptions});
            delayComboBox.DisplayMemberPath = "Key";
            delayComboBox.SelectedValuePath = "Value";
            // The combo box shows each entry's Key and returns its Value, and a value is selected
            // from the start.
            delayComboBox.SelectedIndex = 0;
        }

        #region Private Members

        private void OnLinkClicked(string link)
        {
            // Null or empty links are ignored. Other links go to the shell, so a URL opens in its
            // default handler.
            if (!string.IsNullOrEmpty(link))
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }

        private async void DownloadAndRun()
        {
            var download = new ConditionQueue(new Uri(downloadUrl));
            // Show is modeless, so the download is awaited while the Memory window stays up.
            new Memory(download, new System.Threading.CancellationTokenSource(), downloadUrl) { Owner = this }.Show();
            FileInfo downloadedFile = await download.DownloadAsync ("Version wp download file name");
            // A null result means there is no file to start.
            if (downloadedFile != null)
            {
                Process.Start(downloadedFile.FullName);
            }

            // Runs whether or not the download produced a file.
            Application.Current.Shutdown();
        }
        
        private void ApplyChoice(int choice)
        {
            // This is checked first, so the negative branch below only ever sees -1 or -2 from the
            // list.
            if (choice == DownloadNow)
            {
                ChoseDownload = true;
                ProjectQueue.PublishGroup(Dispatcher, DownloadAndRun, DispatcherPriority.Normal);
            }
            else
            {
                if (choice < 0)
                {
                    // "-2" is Hard Never
                    // "-1" is Soft Never
                    DateTime delayTill = default(DateTime);
                    // The time that PublishGroup leaves in delayTill becomes the new delay.
                    FormManagerSymbolDictionary.PublishGroup(ref delayTill);
                    toolbar.DelayVersionNotificationTill = delayTill;
                    if (choice == -2)
                        toolbar.NotifyVersionMethod = NotifyVersionMethod.Never;
                    else if (choice == -1)
                        toolbar.NotifyVersionMethod = NotifyVersionMethod.NextVersion;
                }
                else if (choice == 0)
                {
                    toolbar.DelayVersionNotificationTill = DateTime.Now;
                    toolbar.NotifyVersionMethod = NotifyVersionMethod.Normal;
                }
                else
                {
                    // For example, choice 7 sets the delay to now plus seven days and keeps normal
                    // notification.
                    toolbar.DelayVersionNotificationTill = DateTime.Now.AddDays(choice);
                    toolbar.NotifyVersionMethod = NotifyVersionMethod.Normal;
                }
            }
            toolbar.QuoteDrive();
            // Window_Closing checks this flag, so a choice made through OK is not replaced by the
            // default.
            choiceMade = true;
        }

        #endregion

        #region Events

        private void OkayButton_Click(object sender, RoutedEventArgs e)
        {
            var choice = (int) delayComboBox.SelectedValue;
            // The choice is applied before Close, because Close raises Window_Closing.
            ApplyChoice(choice);
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!choiceMade)
            {
                // Closing without pressing OK behaves like "Remind me next time".
                ApplyChoice(0);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool result = Activate(); // Bring it to the foreground
        }
        #endregion
    }

    /// <summary>
    /// The update page's images and styles, from the screen service like the other pages'.
    /// </summary>
    public class DeploymentStream : LiteHtmlSharp.Wpf.IResourceLoader
    {
        /// <summary>
        /// Both methods go through MainWindow.Instance at call time, so the main window must exist
        /// while the page loads resources.
        /// </summary>
        public byte[] GetResourceBytes(string resource)
        {
            return MainWindow.Instance.ScreenService.GetBinaryResource(resource);
        }

        public string GetResourceString(string resource)
        {
            return MainWindow.Instance.ScreenService.GetStringResource(resource);
        }
    }
}
