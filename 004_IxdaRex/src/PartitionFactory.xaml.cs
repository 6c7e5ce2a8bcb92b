using System.Windows;
using IxdaRex.WPF;

namespace IxdaRex {
    public partial class PartitionFactory : Window, NodeConverter {
        public PartitionFactory(ProjectResolver viewModel) {
            Owner = MainWindow.Instance;
            DataContext = viewModel;
            // The view model receives this window so it can close it through NodeConverter.
            viewModel.CloseContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// This works only for a window shown with ShowDialog, and setting it closes the window.
        /// </summary>
        public void PublishGroup(bool result) {
            DialogResult = result;
        }

        void NodeConverter.PublishGroup() {
            Close();
        }
    }
}
