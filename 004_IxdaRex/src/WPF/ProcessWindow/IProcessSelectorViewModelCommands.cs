/*
 * Bindable found-connections view and a command to start tracing.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace IxdaRex.WPF.ProcessWindow
{
    public interface IProcessSelectorViewModelCommands
    {
        ICollectionView FoundConnectionsView { get; }

        ICommand StartTraceCommand { get; }
    }
}
