using System;
using System.Linq;
using System.Windows;
using IxdaRex.WPF;

namespace IxdaRex
{
    /// <summary>
    /// The sentinel window: a new sentinel is named and created, and a sentinel's configuration
    /// link is shown to set it up with.
    /// </summary>
    public partial class Toolbox : Window
    {
        private readonly StubLoader purpose;

        public Toolbox(StubLoader purpose)
        {
            InitializeComponent();
            this.purpose = purpose;
            namePanel.Visibility = purpose == StubLoader.colorInstance ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The hub's ID of the sentinel to configure.
        /// </summary>
        public long SentinelID { get; set; }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (purpose != StubLoader.nextAddress)
                return;
            try
            {
                var sentinel = (await MainWindow.Instance.PingServer.GetSentinels()).FirstOrDefault(info => info.ID == SentinelID);
                if (sentinel != null)
                    gm.Text = await MainWindow.Instance.PingServer.GetSentinelConfigLink(sentinel.UniqueID);
            }
            catch (Exception ex)
            {
                MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }

        private async void Create_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sentinel = await MainWindow.Instance.PingServer.CreateSentinel(sentinelName.Text);
                namePanel.IsEnabled = false;
                gm.Text = await MainWindow.Instance.PingServer.GetSentinelConfigLink(sentinel.UniqueID);
            }
            catch (Exception ex)
            {
                MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }
    }
}
