using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using IxdaRex.WPF;
using IxdaRex.WPF.SessionManagement;

namespace IxdaRex
{
    public partial class ManageSessionsDialog : Window, IClosable
    {
        private ISessionManagementViewModel viewModel;

        public ManageSessionsDialog(ISessionManagementViewModel viewModel)
        {
            this.viewModel = viewModel;
            Owner = MainWindow.Instance;
            DataContext = viewModel;
            // The view model closes this dialog through IClosable.
            viewModel.ClosableParent = this;
            InitializeComponent();
            Loaded += ManageSessionsWindow_Loaded;
            Unloaded += ManageSessionsWindow_Unloaded;
        }

        private void ManageSessionsWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The view model is told about closing whenever the window unloads, including after a
            // cancelled load.
            viewModel.Closing();
        }

        private void ManageSessionsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading starts on a thread-pool thread before the progress indicator is shown.
            var loadTask = Task.Run(LoadSessions);
            var cancellation = new CancellationTokenSource();
            var registration = cancellation.Token.Register(CloseOnCancel);
            try
            {
                var progress = BuilderManager.NavigateControl("Loading", loadTask, this, null,
                    TimeSpan.FromSeconds(0.5), true, cancellation, false);
            }
            finally
            {
                // Disposing the registration means a cancel after NavigateControl returns no
                // longer closes the window.
                registration.Dispose();
            }
        }

        private void Sessions_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            viewModel.SelectedSessions = sessions.SelectedItems;
        }

        public void Close(bool dialogResult)
        {
            DialogResult = dialogResult;
            Close();
        }

        private Task LoadSessions()
        {
            return viewModel.Load();
        }

        private void CloseOnCancel()
        {
            // A token callback runs on whichever thread cancels, so Close is sent through the
            // window's dispatcher.
            ProjectQueue.PublishGroup(this.Dispatcher, this.Close, DispatcherPriority.Normal);
        }
    }
}
