/*
 * A session manager view model: a bindable sessions view, a multi-selection list and commands for
 * delete, open, export and toggling DynDns. Load is awaitable, while Closing is a synchronous
 * hook.
 */
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxdaRex.WPF.SessionManagement
{
    public interface ISessionManagementViewModel
    {
        IClosable ClosableParent { get; set; }

        ICollectionView SessionsView { get; }

        /// <summary>
        /// The non-generic IList can hold any selected items.
        /// </summary>
        IList SelectedSessions { get; set; }

        ICommand CancelCommand { get; }

        ICommand DeleteSessionsCommand { get; }

        ICommand OpenSessionsCommand { get; }

        ICommand ExportSessionsCommand { get; }

        ICommand EnableDynDnsCommand { get; }

        ICommand DisableDynDnsCommand { get; }

        /// <summary>
        /// Nullable, so null stands for no expected persistence mode.
        /// </summary>
        Seldevel.Persistence.SessionPersistenceMode? ExpectedPersistenceModel { get; set; }

        Task Load();

        void Closing();
    }
}
