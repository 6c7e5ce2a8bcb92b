using System.Windows;
using IxdaRex.WPF;

namespace IxdaRex {
    public partial class PartitionFactory : Window, IClosable {
        public PartitionFactory(IAlertLogViewModel viewModel) {
            Owner = MainWindow.Instance;
            DataContext = viewModel;
            // The view model receives this window so it can close it through IClosable.
            viewModel.ClosableParent = this;

            InitializeComponent();
        }

        /// <summary>
        /// This works only for a window shown with ShowDialog, and setting it closes the window.
        /// </summary>
        public void Close(bool result) {
            DialogResult = result;
        }

        void IClosable.Close() {
            Close();
        }
    }
}
