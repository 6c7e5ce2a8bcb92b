/*
 * Backs a dialog for managing stored sessions. Load pulls every stored session from the ping
 * server into an observable collection that is shown newest-first by StartTime, then fills in
 * missing sample counts on a background task. Commands act on the rows bound to SelectedSessions:
 * open, export to .pp2 files, delete with a progress window, and switch dynamic DNS on or off.
 * Collection changes made from background code go through the dispatcher captured at construction.
 * Closing cancels the sample-count loop through the token source that Load creates.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Utils;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace IxdaRex.WPF.SessionManagement
{
    public class SessionManagementViewModel : ISessionManagementViewModel, INotifyPropertyChanged
    {
        readonly IPingServer _pingServer;
        readonly Dispatcher _dispatcher;

        IList _selectedSessions;
        readonly ObservableCollection<SessionModel> _sessions = new ObservableCollection<SessionModel>();
        readonly ListCollectionView _sessionsView;
        SessionPersistenceMode? _expectedPersistenceModel;
        IClosable _closableParent;
        /// <summary>
        /// Created by each Load call and cancelled by Closing; only the background sample-count
        /// loop checks it.
        /// </summary>
        CancellationTokenSource cancelLoadSource;

        System.Windows.Visibility _magnetoVisibility;

        public SessionManagementViewModel(IPingServer pingServer)
        {
            _pingServer = pingServer;

            // CurrentDispatcher belongs to the constructing thread, so the object must be built on
            // the UI thread for the BeginInvoke calls to update bound rows.
            _dispatcher = Dispatcher.CurrentDispatcher;

            _sessionsView = new ListCollectionView(_sessions);
            // Sorting happens in the view, so rows can be appended to _sessions in any order.
            _sessionsView.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Descending));

            CancelCommand = new RelayCommand(() => Cancel());
            OpenSessionsCommand = new RelayCommand(() => OpenSessions(), () => SessionsSelected());
            ExportSessionsCommand = new RelayCommand(() => ExportSessions(), () => SessionsSelected());
            DeleteSessionsCommand = new RelayCommand(() => BeginDeleteSessions(), () => SessionsSelected());

            EnableDynDnsCommand = new RelayCommand(
                () =>
                {
                    UpdateDynDnsForSelectedRows(enable: true);
                },
                () => _sessions.Any(s => s.DynDnsAvailable && !s.DynDnsEnabled));

            DisableDynDnsCommand = new RelayCommand(
                () =>
                {
                    UpdateDynDnsForSelectedRows(enable: false);
                },
                () => _sessions.Any(s => s.DynDnsAvailable && s.DynDnsEnabled));

            // Hidden rather than Collapsed keeps the element's layout space when the feature is
            // off.
            MagnetoVisibility = MainWindow.Instance.IsMagnetoEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public IList SelectedSessions
        {
            get
            {
                return _selectedSessions;
            }

            set
            {
                if (_selectedSessions != value)
                {
                    _selectedSessions = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSessions)));
                }
            }
        }

        /// <summary>
        /// Drops any selected item that is not a SessionModel and returns a fresh list, never null,
        /// so callers can keep iterating after SelectedSessions itself is cleared.
        /// </summary>
        IList<SessionModel> TypedSelectedSessions => SelectedSessions?.OfType<SessionModel>().ToList() ?? new List<SessionModel>();

        public ICollectionView SessionsView => _sessionsView;

        public SessionPersistenceMode? ExpectedPersistenceModel
        {
            get
            {
                return _expectedPersistenceModel;
            }

            set
            {
                if (_expectedPersistenceModel != value)
                {
                    _expectedPersistenceModel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExpectedPersistenceModel)));
                }
            }
        }

        public ICommand DeleteSessionsCommand
        {
            get;
        }

        public ICommand OpenSessionsCommand
        {
            get;
        }

        public ICommand ExportSessionsCommand
        {
            get;
        }

        public ICommand EnableDynDnsCommand
        {
            get;
        }

        public ICommand DisableDynDnsCommand
        {
            get;
        }

        public IClosable ClosableParent
        {
            get
            {
                return _closableParent;
            }

            set
            {
                if (_closableParent != value)
                {
                    _closableParent = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ClosableParent)));
                }
            }
        }

        public void Closing()
        {
            // Does nothing if Load has not run yet.
            this.cancelLoadSource?.Cancel();
        }

        public ICommand CancelCommand
        {
            get;
        }

        public System.Windows.Visibility MagnetoVisibility
        {
            get
            {
                return _magnetoVisibility;
            }

            set
            {
                if (_magnetoVisibility != value)
                {
                    _magnetoVisibility = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MagnetoVisibility)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ManageSessionsDialog Window
        {
            get
            {
                return _window;
            }

            set
            {
                if (this._window != value)
                {
                    this._window = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Window)));
                }
            }
        }

        private void UpdateDynDnsForSelectedRows(bool enable)
        {
            foreach (SessionModel session in TypedSelectedSessions)
            {
                // Rows without dynamic DNS support are skipped silently.
                if (session.DynDnsAvailable)
                {
                    session.DynDnsEnabled = enable;
                }
            }
        }

        ManageSessionsDialog _window;

        public async Task Load()
        {
            this.cancelLoadSource = new CancellationTokenSource();
            try
            {
                // Both server calls are awaited before any row is added, so the sentinel filter
                // below applies consistently to all rows.
                ISessionSnapshot[] currentSessions = await _pingServer.GetAllStoredSessionsAsync();
                bool isSentinel = await MainWindow.Instance.PingServer.IsSentinelEnabledAsync();

                foreach (ISessionSnapshot snapshot in currentSessions)
                {
                    // A nonzero HubSessionID marks a sentinel client session; such rows are hidden
                    // when sentinel mode is enabled.
                    bool isSentinelClientSession = snapshot.HubSessionID != 0;

                    _dispatcher.BeginInvoke((Action)(() =>
                    {
                        SessionModel model = new SessionModel(snapshot);
                        if (snapshot.SentinelID != null)
                        {
                            // Falls back to "Agent 1" when the SentinelID matches no known
                            // sentinel.
                            model.SentinelName = MainWindow.Instance.Sentinels.Any(s => s.UniqueID == snapshot.SentinelID)
                                ? MainWindow.Instance.Sentinels.First(s => snapshot.SentinelID == s.UniqueID).Name
                                : "Agent 1";
                        }
                        else
                        {
                            model.SentinelName = "";
                        }
                        // Each row forwards its DNS mode changes to SessionModel_DnsModeChanged,
                        // which pushes them to the server-side collector.
                        model.DnsModeChanged += this.SessionModel_DnsModeChanged;
                        if (isSentinel)
                        {
                            if (isSentinelClientSession == false)
                            {
                                this._sessions.Add(model);
                            }
                        }
                        else
                        {
                            _sessions.Add(model);
                        }

                    }), DispatcherPriority.Normal);
                }

                // Load does not return until this loop finishes or is cancelled, because the task
                // is waited on synchronously.
                Task.Run(() =>
                {
                    // Sessions that ended most recently get their counts first.
                    foreach (var session in currentSessions.OrderByDescending(session => session.EndTime))
                    {
                        // Checked once per session, so a Closing call takes effect before the next
                        // server request.
                        if (this.cancelLoadSource.IsCancellationRequested)
                        {
                            return;
                        }

                        // A negative count means it has not been computed yet; other sessions need
                        // no request.
                        if (session.SampleCount < 0)
                        {
                            long sampCount = 0;
                            try
                            {
                                sampCount = _pingServer.GetSampleCountForSession(session.SessionID);
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation ends the whole loop instead of marking this one
                                // session.
                                return;
                            }
                            catch
                            {
                                // Any other failure stores -2 and the loop moves on to the next
                                // session.
                                sampCount = -2;
                            }

                            session.SampleCount = sampCount;

                            _dispatcher.BeginInvoke((Action)(() =>
                            {
                                // This update is queued after the row additions at the same
                                // priority, so the row normally exists; it can still be absent
                                // when the sentinel filter skipped it, hence the null check.
                                _sessions.FirstOrDefault(sm => sm.SessionID == session.SessionID)?.SetSampleCount(sampCount);
                            }), DispatcherPriority.Normal);
                        }
                    }
                }).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Failures from either phase end here, so callers of Load never see an exception.
                MainWindow.ExceptionHandler.FindAssistant(ex);
            }
        }

        void SessionModel_DnsModeChanged(ISessionSnapshot session)
        {
            string collectorId = _pingServer.GetCollectorIDBySessionID(session.SessionID);
            var collector = _pingServer.GetCollectorByID(collectorId);
            // Sessions whose collector is not loaded are left unchanged.
            if (collector == null)
            {
                return;
            }

            collector.SetDynamicDnsMode(session.DynamicDnsMode);
        }

        bool SessionsSelected()
        {
            // True when at least one selected item is a SessionModel; it rebuilds the list each
            // time it is evaluated.
            return (TypedSelectedSessions != null) && TypedSelectedSessions.Any();
        }

        void BeginDeleteSessions()
        {
            // This same source goes both to the deletion task and to the progress window, which
            // lets the window cancel the deletion.
            var cancellationSource = new CancellationTokenSource();

            BuilderManager progressWindow = null;
            // DeleteSessionsAsync starts before NavigateControl returns, so progressWindow
            // can still be null when the first progress report comes in.
            progressWindow = BuilderManager.NavigateControl("Deleting Sessions", DeleteSessionsAsync(cancellationSource.Token, progress => {
                if(progressWindow != null)
                {
                    progressWindow.IsIndeterminate = false;
                    progressWindow.QuoteBookmark(progress);
                }
            }), Window, null, default(TimeSpan), true, cancellationSource, false, null, false);
        }

        async Task DeleteSessionsAsync(CancellationToken cancelToken, Action<float> progressReporter)
        {
            var selectedSessions = TypedSelectedSessions;
            var selectedSessionsCount = selectedSessions.Count;
            // Progress is shown only for a batch; a single deletion leaves the window
            // indeterminate.
            bool reportProgress = selectedSessionsCount > 1;
            for(var i = 0; i < selectedSessionsCount; i++)
            {
                var session = selectedSessions[i];
                // Checked before each deletion, so cancelling stops the next delete, while
                // sessions already deleted stay deleted.
                cancelToken.ThrowIfCancellationRequested();
                await _pingServer.DeleteSessionAsync(session.SessionID);
                // A row leaves the view only after the server delete succeeds; if
                // DeleteSessionAsync throws, the row stays and the loop stops.
                _sessionsView.Remove(session);

                if (reportProgress)
                {
                    // Percent of the batch done, e.g. with 4 selected, finishing the second (i =
                    // 1) reports 2 / 4 * 100 = 50.
                    progressReporter((i + 1) / (float)selectedSessions.Count * 100);
                }
            }

            // Reached only after every selected session is deleted; the copy taken at the start is
            // not affected.
            SelectedSessions.Clear();
        }

        async void ExportSessions()
        {
            foreach (var session in TypedSelectedSessions)
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = session.DisplayName.PublishGroup(".pp2", false),
                    DefaultExt = ".pp2",
                    Filter = "IxdaRex 2 Session File (*.pp2)|*.pp2",
                };

                if(saveFileDialog.ShowDialog() != true)
                {
                    // Cancelling one dialog skips only that session; the next selected session
                    // still gets its own dialog.
                    continue;
                }

                string fileName = saveFileDialog.FileName.PublishGroup(".pp2", true);

                string collectorId = _pingServer.GetCollectorIDBySessionID(session.SessionID);
                var collector = _pingServer.GetCollectorByID(collectorId);
                if (collector == null)
                {
                    // A session with no loaded collector is loaded first, which yields a new
                    // collector ID to look up.
                    collectorId = _pingServer.LoadSession(session.SessionID);
                    collector = _pingServer.GetCollectorByID(collectorId);
                }

                if (collector == null)
                {
                    // If loading still yields no collector, nothing is written for this session.
                    continue;
                }

                // The file is created before SavePP2 runs, so a failure during the save leaves an
                // empty file behind.
                using (var stream = File.Create(fileName))
                {
                    byte[] bytes = await _pingServer.SavePP2(collector.CollectorID, default(DateTime), default(DateTime), -1, MainWindow.Instance.License);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
        }

        void OpenSessions()
        {
            // The parent closes before the sessions open; the selection is still readable because
            // it lives in this view model.
            ClosableParent?.Close();
            PageSettings.OpenPingPath(new SessionPathModel
            {
                SessionIDs = TypedSelectedSessions.Select(x => x.SessionID).ToArray(),
            });
        }

        void Cancel()
        {
            ClosableParent?.Close();
        }
    }
}
