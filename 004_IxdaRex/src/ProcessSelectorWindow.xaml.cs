/*
 * Shows the process connection list in a docked tool window, binds it to the given view model, and
 * disposes that view model when the window closes.
 */
using IxdaRex.WPF.ProcessWindow;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    public partial class ProcessSelectorWindow : DockedToolWindow
    {
        private readonly ProcessSelectorViewModel _viewModel;

        public ProcessSelectorWindow(ProcessSelectorViewModel viewModel, DockSite dockSite) : base(dockSite)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        public override void OnClosing()
        {
            _viewModel.Dispose();
        }
    }
}
