/*
 * Turns the machine's TCP and UDP connection table into a bindable list of connections, grouped by
 * process, for the process selector. The constructor subscribes to the connection source's add,
 * insert and change events. Start then loads the table and begins auto refresh on a thread-pool
 * task. Each event is filtered, turned into a ProcessConnectionModel and upserted into a tagged
 * list, and that list's changes are raised again as ConnectionsChanged. Stop, which Dispose also
 * calls, halts the refresh.
 */
using GalaSoft.MvvmLight.CommandWpf;
using IxdaRex.WPF.WpfUtilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using IpHlpApidotnet;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Specialized;
using CoreLib;
using Process = System.Diagnostics.Process;

namespace IxdaRex.WPF.ProcessWindow
{
    /// <summary>
    /// One connection row in the selector. Tag is created on first read and then reused, so each
    /// instance keeps one MethodProvider for its lifetime.
    /// </summary>
    public class ProcessConnectionModel : IProcessConnection
    {
        private MethodProvider _tag;
        public int ProcessID { get; set; }
        public string ProcessName { get; set; }
        public string Host { get; set; }
        public IPAddress IP { get; set; }
        public DateTime LastUse { get; set; }
        public ProtocolType Protocol { get; set; }

        public ProcessConnectionModel() { }

        public MethodProvider Tag => _tag ?? (_tag = new MethodProvider(this));
    }

    public class ProcessSelectorViewModel : IProcessSelectorViewModelCommands, INotifyPropertyChanged, ActionResolver, IDisposable
    {
        /// <summary>
        /// Keyed by each model's Tag. FoundConnections, Connections and FoundConnectionsView all
        /// expose this same list, and its CollectionChanged feeds ConnectionsChanged.
        /// </summary>
        private readonly ObservableConcurrentTaggedList<MethodProvider, ProcessConnectionModel> _foundConnections =
            new ObservableConcurrentTaggedList<MethodProvider, ProcessConnectionModel>();
        private readonly TCPUDPConnections _connections;
        private readonly Dispatcher _dispatcher;
        private readonly Process _currentProcess;

        public IEnumerable<ProcessConnectionModel> FoundConnections => _foundConnections;
        public IEnumerable<IProcessConnection> Connections => FoundConnections;
        private event CollectionChangedHandler<IProcessConnection> CollectionChanged;
        public ICollectionView FoundConnectionsView { get; }
        public ICommand StartTraceCommand { get; }
        public bool IsRunning { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event CollectionChangedHandler<IProcessConnection> ConnectionsChanged;

        public ProcessSelectorViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Rows are grouped by process name, so all connections of one process appear under one
            // header.
            FoundConnectionsView = CollectionViewSource.GetDefaultView(FoundConnections);
            FoundConnectionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ProcessConnectionModel.ProcessName)));

            StartTraceCommand = new RelayCommand<ProcessConnectionModel>(StartTrace);

            _currentProcess = Process.GetCurrentProcess();
            _connections = new TCPUDPConnections();
            _connections.ItemAdded += Connections_ItemAdded;
            _connections.ItemInserted += Connections_ItemInserted;
            _connections.ItemChanged += Connections_ItemChanged;
            // Handlers are attached before Start loads anything, so the first load also goes
            // through Connections_ItemAdded.
            _foundConnections.CollectionChanged += FoundConnections_CollectionChanged;
        }

        public void Start()
        {
            // Guarded by IsRunning so that repeated calls do not start a second load or refresh.
            // The flag is set before the task runs, and the task is not awaited, so Start returns
            // at once and connection events arrive off the UI thread.
            if (!IsRunning)
            {
                IsRunning = true;
                var task = Task.Run(() =>
                {
                    _connections.GetTcpConnections();
                    _connections.StartAutoRefresh();
                });
            }
        }

        public void Stop()
        {
            if (IsRunning)
            {
                IsRunning = false;
                // Only auto refresh stops; rows already found stay in the list.
                _connections.StopAutoRefresh();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void FoundConnections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An Add reports the new items; any other action reports the old items, so a Remove
            // forwards the rows that left.
            var changedItems = (e.Action == NotifyCollectionChangedAction.Add ? e.NewItems : e.OldItems)
                .Cast<ProcessConnectionModel>()
                .ToList();

            ConnectionsChanged?.Invoke(e.Action, changedItems.ToArray<IProcessConnection>());
        }

        private void StartTrace(ProcessConnectionModel targetConnection)
        {
            // Host is the resolved name or, when none was found, the IP text set in
            // Connections_ItemAdded.
            MainWindow.Instance.SwitchTabToTrace(true, true, false, false).StartNewTrace(targetConnection.Host);
        }

        private void Connections_ItemChanged(object sender, TCPUDPConnection item, int Pos)
        {
            // A changed entry is handled like a new one, and the upsert replaces the stored row,
            // so Pos is not needed.
            Connections_ItemAdded(sender, item);
        }

        private void Connections_ItemAdded(object sender, TCPUDPConnection item)
        {
            if (IsRelevantConnection(item))
            {
                var isUDP = item.Protocol == Protocol.UDP;
                // UDP rows use the local address and TCP rows the remote address, the same choice
                // IsRelevantConnection makes.
                var connectedIP = isUDP ? item.Local.Address : item.Remote.Address;
                var connectedHost = DeviceToken.colorInstance.DisableDatabase(connectedIP, false) ?? connectedIP.ToString();

                var newConnection = new ProcessConnectionModel
                {
                    ProcessID = item.PID,
                    ProcessName = item.ProcessName,
                    Host = connectedHost,
                    IP = connectedIP,
                    Protocol = isUDP ? ProtocolType.Udp : ProtocolType.Tcp,
                    LastUse = item.WasActiveAt
                };

                // Upsert keyed by the new model's Tag: if the key is present, the new model
                // replaces the existing row; otherwise it is added.
                _foundConnections.AddOrUpdate(newConnection.Tag, newConnection, (tag, existingConnection) => newConnection);
                return;
            }
        }

        private void Connections_ItemInserted(object sender, TCPUDPConnection item, int Position)
        {
            // The position is ignored because the list is keyed, not ordered.
            Connections_ItemAdded(sender, item);
        }

        private bool IsRelevantConnection(TCPUDPConnection connection)
        {
            var isUDP = connection.Protocol == Protocol.UDP;
            var relevantIP = isUDP ? connection.Local?.Address : connection.Remote?.Address;
            if (connection.PID != _currentProcess.Id)
            {
                if (isUDP || connection.State == "ESTABLISHED")
                {
                    if (relevantIP != null && !relevantIP.Equals(IPAddress.Any) && !IPAddress.IsLoopback(relevantIP))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsRelevantProcess(Process process)
        {
            return process.Responding;
        }
    }

    /// <summary>
    /// Gives six fixed rows and no command. Each read of FoundConnections builds a new array, and
    /// its view has no grouping.
    /// </summary>
    public class DesignProcessSelectorViewModel : IProcessSelectorViewModelCommands
    {
        public ICollectionView FoundConnectionsView => CollectionViewSource.GetDefaultView(FoundConnections);

        public IEnumerable<ProcessConnectionModel> FoundConnections => new ProcessConnectionModel[]
        {
            new ProcessConnectionModel { ProcessName = "System", Host = "localhost" },
            new ProcessConnectionModel { ProcessName = "HNSProxy", Host = "localhost" },
            new ProcessConnectionModel { ProcessName = "HNSProxy", Host = "localhost" },
            new ProcessConnectionModel { ProcessName = "HNSProxy", Host = "localhost" },
            new ProcessConnectionModel { ProcessName = "HNSProxy", Host = "localhost" },
            new ProcessConnectionModel { ProcessName = "HNSProxy", Host = "localhost" }
        };

        public ICommand StartTraceCommand => null;
    }
}
