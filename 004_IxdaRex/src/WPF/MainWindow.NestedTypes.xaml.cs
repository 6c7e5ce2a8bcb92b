/*
 * Holds the closure classes and async state machines that carry MainWindow's event handlers and
 * commands. Each closure class stores captured values, such as a collector ID, an index, a
 * sentinel record or the window itself, for a predicate or callback that runs later. Each state
 * machine struct runs one async body with a single await. Its state field is 0 while suspended at
 * that await and negative otherwise, and the pending awaiter is parked in a field across the
 * suspension. GroupInvoker reconciles trace windows with the server's running collectors, using
 * DialogSet, TextFileSet and MemoryAttribute as matchers. MenuItemHelper merges the server's
 * sentinel list into MainWindow.Sentinels and the saved settings, using NodeDictionary and
 * ControlManager.
 */
using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace IxdaRex.WPF
{
    public partial class MainWindow : Window, IMainWindow
    {
        #region Nested Types

        private partial struct ControlService : IAsyncStateMachine
        {
            /// <summary>
            /// Exports the running squad to a file the user picks, then awaits the save task and
            /// reports any errors that were collected during serialization.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                // colorInstance is the state: 0 means resume after the save await, and any other
                // value starts the body from the top.
                int instructionStream = colorInstance;
                MainWindow context = axs;
                // The inner catch swallows everything from the body, so this outer catch only sees
                // exceptions thrown by ExceptionHandler.FindAssistant inside that inner catch.
                try
                {
                    try
                    {
                        TaskAwaiter buildContextPipeline;

                        if (instructionStream != 0)
                        {
                            Seldevel.Persistence.ISquad squad;
                            // Both conditions must hold: at least one document window must be open
                            // and the server must return a running squad. Because of
                            // short-circuiting, GetRunningSquad is not called at all when no
                            // document windows are open.
                            if (!context.mainDockingManager.DocumentWindows.Any() || (squad = context.PingServer.GetRunningSquad()) == null)
                            {
                                // With nothing to export, the method shows a message and completes
                                // without opening the save dialog.
                                MessageBox.Show(MemoryConverter.PublishGroup(49504));
                                colorInstance = -2;
                                axr.SetResult();
                                return;
                            }

                            SaveFileDialog saveFileDialog = new SaveFileDialog
                            {
                                DefaultExt = MemoryConverter.PublishGroup(47809),
                                Filter = MemoryConverter.PublishGroup(49545)
                            };
                            bool? nullable = saveFileDialog.ShowDialog();
                            // ShowDialog returns bool?, and GetValueOrDefault treats both null and
                            // false as cancel, so the method ends without saving in either case.
                            if (!nullable.GetValueOrDefault())
                            {
                                colorInstance = -2;
                                axr.SetResult();
                                return;
                            }

                            // axt must exist before OrderConnection is called, because the
                            // delegate axt.Add is bound to this list instance. Every exception
                            // reported through that callback lands here.
                            axt = new List<Exception>();
                            JObject jobject = Seldevel.Persistence.StreamFactory.NavigateControl(context.OrderConnection(axt.Add));
                            // The same save task is handed to BuilderManager.NavigateControl,
                            // together with the window and a 1.5-second TimeSpan, and is then
                            // awaited below.
                            Task save = CoreLib.DockingPaneAttribute.Create(context.PingServer, squad, jobject, saveFileDialog.FileName, context.License, null);
                            BuilderManager uploadLogs = BuilderManager.NavigateControl(
                                OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(49628), saveFileDialog.FileName),
                                save,
                                context,
                                null,
                                TimeSpan.FromSeconds(1.5),
                                true,
                                null,
                                false,
                                null,
                                false);

                            buildContextPipeline = save.GetAwaiter();
                            // If the save is still running, the awaiter is parked in axu, the
                            // state is set to 0 and the continuation is registered. MoveNext then
                            // re-enters through the else branch.
                            if (!buildContextPipeline.IsCompleted)
                            {
                                colorInstance = 0;
                                axu = buildContextPipeline;
                                axr.AwaitUnsafeOnCompleted(ref buildContextPipeline, ref this);
                                return;
                            }
                        }
                        else
                        {
                            // This is the resume path: it restores the parked awaiter, clears the
                            // field so it holds no stale awaiter, and marks the state machine
                            // running (-1).
                            buildContextPipeline = axu;
                            axu = default;
                            colorInstance = -1;
                        }
                        // GetResult rethrows a failed save. That exception goes to the inner
                        // catch, and the errors in axt are then not reported.
                        buildContextPipeline.GetResult();

                        // The collected errors decide what is reported. With none, ex is null and
                        // nothing is reported. With exactly one, that exception is reported as is.
                        // With two or more, all of them are wrapped in one AggregateException.
                        Exception ex = axt.FirstOrDefault();
                        if (axt.Count > 1)
                        {
                            ex = new AggregateException(MemoryConverter.PublishGroup(49649), axt);
                        }

                        if (ex != null)
                        {
                            ExceptionHandler.FindAssistant(ex);
                        }
                        // Releases the list so the state machine no longer holds the collected
                        // exceptions after completion.
                        axt = null;
                    }
                    catch (Exception ex2)
                    {
                        ExceptionHandler.FindAssistant(ex2);
                    }
                }
                catch (Exception exception)
                {
                    // A failure escaping both catches faults the builder, and -2 marks the state
                    // machine finished.
                    colorInstance = -2;
                    axr.SetException(exception);
                    return;
                }
                colorInstance = -2;
                axr.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                // Forwards to the builder, which keeps the reference it needs to resume this state
                // machine after an await.
                axr.SetStateMachine(stateMachine);
            }
        }
        /// <summary>
        /// Captures the document window being closed and the main window for the callback below.
        /// </summary>
        private sealed class GroupInvoker
        {
            public DocumentWindow documentWindow;
            public MainWindow context;

            /// <summary>
            /// Closes the captured document window, then adjusts trace windows in two passes. The
            /// first pass depends on whether any trace windows are open. The second, trial-only
            /// pass closes trace windows whose collector stopped and opens windows for running
            /// collectors that lack one.
            /// </summary>
            internal void PublishGroup()
            {
                documentWindow?.Close();

                if (!context.traceWindows.Any())
                {
                    // flag is null when PingServer is null. Because the test is == false, null
                    // does not count as "no collectors" and falls through to the summary-window
                    // branch.
                    bool? flag = context.PingServer?.HasAnyCollectors();
                    if (flag == false)
                    {
                        // With no trace windows and a server that explicitly reports no
                        // collectors, a trace tab is opened through SwitchTabToTrace instead of
                        // per-collector windows.
                        TraceWindow traceWindow = context.SwitchTabToTrace(false, false, false, false);
                    }
                    else if (!context.summaryWindows.Any())
                    {
                        // The empty-array fallback makes the loop run zero times when PingServer
                        // is null.
                        string[] runningCollectorsIDs = context.PingServer?.GetRunningCollectorsIDs() ?? new string[0];
                        int num = 0;
                        while (num < runningCollectorsIDs.Length)
                        {
                            DialogSet match = new DialogSet
                            {
                                collectorId = runningCollectorsIDs[num]
                            };
                            Seldevel.Controller.ICollector collector = context.PingServer?.GetCollectorByID(match.collectorId);
                            // A window is opened only when the collector resolves on the server
                            // and no trace window already shows that collector ID.
                            if (collector != null && !context.traceWindows.Any(match.PublishGroup))
                            {
                                TraceWindow traceWindow2 = context.OpenTraceWindow(collector, true);
                            }
                            num++;
                        }
                    }
                }
                else if (Task.Run<int>(QuoteDrive).GetAwaiter().GetResult() > context.traceWindows.Count &&
                  context.LicenseService.GetCurrent().EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Trial)
                {
                    // This branch runs when trace windows already exist, the server counts more
                    // collectors than there are open trace windows, and the license is in trial
                    // mode. The count comes from QuoteDrive, which runs on a pool thread while
                    // this thread waits for its result.
                    string[] runningCollectorsIDs2 = context.PingServer?.GetRunningCollectorsIDs();
                    for (int i = 0; i < runningCollectorsIDs2.Length; i++)
                    {
                        TextFileSet match = new TextFileSet
                        {
                            collectorId = runningCollectorsIDs2[i]
                        };
                        if (!context.traceWindows.Any(match.PublishGroup))
                        {
                            TraceWindow traceWindow3 = context.OpenTraceWindow(context.PingServer.GetCollectorByID(match.collectorId), true);
                        }
                    }
                }

                // This pass runs after whichever branch above ran. It requires a connected service
                // and a trial license.
                if (context.ServiceIsConnected && context.License.EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Trial)
                {
                    string[] runningIds = context.PingServer?.GetRunningCollectorsIDs();
                    // openIds holds one collector ID per open trace window, taken through the
                    // cached selector.
                    string[] openIds = context.traceWindows.Select(MainWindow.CachedLambdas.colorInstance.ClearMenuItem).ToArray();
                    // Example: with running {A,B} and open {B,C}, source is {A} and stale is {C},
                    // so the window for C is closed and one for A is opened. With running {A} and
                    // open {A,C}, source is empty and the window for C stays open.
                    IEnumerable<string> source = runningIds?.Except(openIds);
                    if (source.Any())
                    {
                        // collectorIds is a deferred Except query that is evaluated again on each
                        // Any or Contains call. Since both arrays are fixed, its result does not
                        // change.
                        MemoryAttribute stale = new MemoryAttribute
                        {
                            collectorIds = openIds.Except(runningIds)
                        };
                        if (stale.collectorIds.Any())
                        {
                            // ToArray takes a snapshot, so removing from traceWindows does not change the
                            // sequence being enumerated.
                            foreach (TraceWindow traceWindow4 in context.traceWindows.Where(stale.PublishGroup).ToArray())
                            {
                                // Each stale window is closed and also removed from traceWindows,
                                // so later ID lists stop reporting it.
                                traceWindow4.Close();
                                context.traceWindows.Remove(traceWindow4);
                            }
                        }

                        // source reads the runningIds and openIds arrays, not traceWindows, so the
                        // windows closed or opened in these loops do not alter which IDs it
                        // yields.
                        foreach (string item2 in source)
                        {
                            Seldevel.Controller.ICollector collector2 = context.PingServer?.GetCollectorByID(item2);
                            if (collector2 != null)
                            {
                                TraceWindow traceWindow5 = context.OpenTraceWindow(collector2, true);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Supplies the server's collector count for the Task.Run comparison above.
            /// </summary>
            internal int QuoteDrive()
            {
                return context.PingServer.CollectorCount();
            }
        }
        /// <summary>
        /// Matches a trace window whose view model reports the captured collector ID.
        /// </summary>
        private sealed class DialogSet
        {
            public string collectorId;
            internal bool PublishGroup(TraceWindow window)
            {
                return window.vm.CollectorID == collectorId;
            }
        }
        private sealed class TextFileSet
        {
            public string collectorId;
            internal bool PublishGroup(TraceWindow window)
            {
                // Unlike DialogSet, this compares through vm.Collector rather than vm.CollectorID,
                // so vm.Collector must be set for every window in traceWindows.
                return window.vm.Collector.CollectorID == collectorId;
            }
        }
        /// <summary>
        /// Matches trace windows whose collector ID is in collectorIds. When that is a deferred
        /// Except, the set difference is recomputed on every call.
        /// </summary>
        private sealed class MemoryAttribute
        {
            public IEnumerable<string> collectorIds;
            internal bool PublishGroup(TraceWindow window)
            {
                return collectorIds.Contains(window.vm.CollectorID);
            }
        }
        /// <summary>
        /// Event handler that disconnects the database only if the captured trace window is the
        /// docking manager's active window at the moment the event fires.
        /// </summary>
        private sealed class ContextQueue
        {
            public MainWindow mainWindow;
            public TraceWindow traceWindow;
            internal void PublishGroup(object source, EventArgs e)
            {
                if (mainWindow.mainDockingManager.ActiveWindow == traceWindow)
                {
                    mainWindow.DisconnectDatabase();
                }
            }
        }
        /// <summary>
        /// Matches summary details whose name equals a resource format string filled with the
        /// captured index.
        /// </summary>
        private sealed class ConnectionEditor
        {
            public int index;
            internal bool PublishGroup(Seldevel.Model.ISummaryDetails details)
            {
                return details.Name == string.Format(MemoryConverter.PublishGroup(22122), index);
            }
        }
        /// <summary>
        /// Handles a change of transport connection state for the main window.
        /// </summary>
        private sealed class TemplateSerializer
        {
            public MainWindow mainWindow;
            public IClientTransport transport;

            /// <summary>
            /// Passes the transport and its connection flag to every base trace window first. Then,
            /// when connected, it calls NavigateControl on any existing ox and clears it. When
            /// disconnected, it either creates and shows a new BitmapStack for the transport
            /// address or calls QuoteDrive on the existing ox.
            /// </summary>
            internal void PublishGroup()
            {
                bool flag = mainWindow.UnregisterPlugin();
                foreach (FormDictionary baseTraceWindow in mainWindow.BaseTraceWindows)
                {
                    baseTraceWindow.AllocateFile(transport, transport.IsConnected);
                }
                if (transport.IsConnected)
                {
                    if (mainWindow.ox != null)
                    {
                        mainWindow.ox.NavigateControl();
                        mainWindow.ox = null;
                    }
                }
                else if (mainWindow.ox == null)
                {
                    // The new BitmapStack is owned by the main window and is stored in ox before
                    // ShowDialog blocks. A call made while it is showing therefore takes the
                    // QuoteDrive branch instead of creating a second one.
                    mainWindow.ox = new BitmapStack(transport.GetAddress())
                    {
                        Owner = mainWindow
                    };
                    bool? nullable = mainWindow.ox.ShowDialog();
                    bool flag2 = true;
                    // num is true unless the dialog returned exactly true, so both cancel and a
                    // null result lead to UpdateBuilder.
                    bool num = !(nullable.GetValueOrDefault() == flag2 && nullable.HasValue);
                    // ox is cleared once ShowDialog returns, so the next disconnect creates a
                    // fresh BitmapStack.
                    mainWindow.ox = null;
                    if (num)
                    {
                        mainWindow.UpdateBuilder();
                    }
                }
                else
                {
                    mainWindow.ox.QuoteDrive();
                }
            }
        }
        /// <summary>
        /// Carries the configurations to a deferred RebuildSymbol call on the main window.
        /// </summary>
        private sealed class DiskSite
        {
            public MainWindow mainWindow;
            public IEnumerable<Seldevel.Settings.IBaseConfiguration> configurations;
            internal void PublishGroup()
            {
                mainWindow.RebuildSymbol(configurations);
            }
        }
        /// <summary>
        /// Matches client configurations by ID against the captured configuration.
        /// </summary>
        private sealed class PluginStream
        {
            public Seldevel.Settings.IBaseConfiguration configuration;
            internal bool PublishGroup(Seldevel.Settings.ClientConfiguration clientConfiguration)
            {
                return clientConfiguration.ID == configuration.ID;
            }
        }
        /// <summary>
        /// Async body run when the magneto connection changes. It checks the server for unloaded
        /// sessions and reports them.
        /// </summary>
        private struct TemplateManager : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public Seldevel.Controller.IMagnetoConnectionChangedArgs args;
            public MainWindow mainWindow;

            /// <summary>
            /// Holds the pending sessions awaiter across the suspension. It is cleared on resume.
            /// </summary>
            private TaskAwaiter<Seldevel.Persistence.ISessionSnapshot[]> pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int instructionStream = state;
                MainWindow context = mainWindow;
                try
                {
                    // On first entry the body runs only when args.Connected is true. A resume
                    // (state 0) always proceeds, because the connection was already checked before
                    // suspending.
                    if (instructionStream == 0 || args.Connected)
                    {
                        if (instructionStream != 0)
                        {
                            context.LoadQueue();
                        }
                        try
                        {
                            Seldevel.Persistence.ISessionSnapshot[] result;
                            TaskAwaiter<Seldevel.Persistence.ISessionSnapshot[]> awaiter;

                            if (instructionStream != 0)
                            {
                                awaiter = context.PingServer.GetUnloadedMagnetoSessions().GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    state = 0;
                                    pendingAwaiter = awaiter;
                                    builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = pendingAwaiter;
                                pendingAwaiter = default;
                                state = -1;
                            }
                            result = awaiter.GetResult();
                            try
                            {
                                // The session count picks the report: 0 reports nothing, 1 throws
                                // the single-session message, and any larger count, for example 3,
                                // throws the formatted message containing 3. Each exception is
                                // caught at once and passed to ResolveCondition.
                                if (result.Length == 1)
                                {
                                    throw new Exception(MemoryConverter.PublishGroup(49712));
                                }
                                if (result.Length > 1)
                                {
                                    throw new Exception(string.Format(MemoryConverter.PublishGroup(49922), result.Length));
                                }
                            }
                            catch (Exception result2)
                            {
                                context.ResolveCondition(context, result2);
                            }
                        }
                        catch (Exception frame2)
                        {
                            // Failures from LoadQueue, fetching sessions or ResolveCondition go to
                            // ExceptionHandler instead of faulting the builder.
                            ExceptionHandler.FindAssistant(frame2);
                        }
                    }
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }
        /// <summary>
        /// Handles a sentinel offline notification, keeping the main window's message window and
        /// open flag in step.
        /// </summary>
        private sealed class AspectFactory
        {
            public Seldevel.Controller.ISentinelOfflineNotificationArgs args;
            public MainWindow mainWindow;
            internal void PublishGroup()
            {
                // An unconfigured sentinel gets a modal Toolbox for its ID. Otherwise the message
                // goes into the shared GroupContext window, which is created only when the open
                // flag is false.
                if (!args.IsConfigured)
                {
                    new Toolbox(StubLoader.nextAddress)
                    {
                        SentinelID = args.SentinelID
                    }.ShowDialog();
                }
                else if (mainWindow.SentinelNotificationWindowOpen)
                {
                    mainWindow.MaghubMessageWindow.AppendMessage(args.Message);
                }
                else
                {
                    mainWindow.MaghubMessageWindow = new GroupContext();
                    // The closing handler is attached before Show so that closing the window
                    // resets the flag. The next notification then creates a new window instead of
                    // appending to a closed one.
                    mainWindow.MaghubMessageWindow.WindowClosing += QuoteDrive;
                    mainWindow.MaghubMessageWindow.AppendMessage(args.Message);
                    mainWindow.MaghubMessageWindow.Show();
                    mainWindow.SentinelNotificationWindowOpen = true;
                }
            }

            internal void QuoteDrive()
            {
                mainWindow.SentinelNotificationWindowOpen = false;
            }
        }
        /// <summary>
        /// Matches a combo-box item whose sentinel has the captured UniqueID. An item without
        /// SentinelInfo yields null and matches only a null UniqueID.
        /// </summary>
        private sealed class TemplateInfo
        {
            public Seldevel.Controller.ClientSentinelInfo sentinelInfo;
            internal bool PublishGroup(ComboBoxSentinelItem item)
            {
                return item.SentinelInfo?.UniqueID == sentinelInfo.UniqueID;
            }
        }
        /// <summary>
        /// Matches a sentinel whose UniqueID equals that of comboBoxItems[index]. A missing
        /// SentinelInfo there yields null, which matches only a null UniqueID.
        /// </summary>
        private sealed class Builder
        {
            public int index;
            public MainWindow context;
            internal bool PublishGroup(Seldevel.Controller.ClientSentinelInfo info)
            {
                string uniqueID = info.UniqueID;
                Seldevel.Controller.ClientSentinelInfo sentinelInfo = context.comboBoxItems[index].SentinelInfo;
                string result;
                if (sentinelInfo == null)
                {
                    result = null;
                }
                else
                {
                    result = sentinelInfo.UniqueID;
                }
                return uniqueID == result;
            }
        }
        /// <summary>
        /// Matches a sentinel by UniqueID against the captured server record.
        /// </summary>
        private sealed class NodeDictionary
        {
            public Seldevel.Controller.ClientSentinelInfo sentinelInfo;
            internal bool PublishGroup(Seldevel.Controller.ClientSentinelInfo info)
            {
                return info.UniqueID == sentinelInfo.UniqueID;
            }
        }
        /// <summary>
        /// index is changed by the removal loop in MenuItemHelper, and each call reads its current
        /// value.
        /// </summary>
        private sealed class ControlManager
        {
            public int index;
            public MainWindow mainWindow;
            internal bool PublishGroup(Seldevel.Controller.ClientSentinelInfo info)
            {
                return info.UniqueID == mainWindow.Sentinels[index].UniqueID;
            }
        }
        /// <summary>
        /// Async body that refreshes MainWindow.Sentinels and the saved sentinel list from the
        /// server.
        /// </summary>
        private struct MenuItemHelper : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public MainWindow mainWindow;

            private Seldevel.Settings.MagHubClientSettings settings;
            private TaskAwaiter<IEnumerable<Seldevel.Controller.ClientSentinelInfo>> pendingAwaiter;

            /// <summary>
            /// On first entry off the UI thread, the body only posts context.LoadQueue to the
            /// dispatcher at Normal priority and finishes. On the UI thread, or on resume, it does
            /// the refresh.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int instructionStream = state;
                MainWindow context = mainWindow;
                try
                {
                    if (instructionStream != 0 && !context.Dispatcher.CheckAccess())
                    {
                        Dispatcher dispatcher = context.Dispatcher;
                        Action action = context.LoadQueue;
                        DispatcherPriority priority = DispatcherPriority.Normal;
                        ProjectQueue.PublishGroup(dispatcher, action, priority);
                    }
                    else
                    {
                        try
                        {
                            IEnumerable<Seldevel.Controller.ClientSentinelInfo> array;
                            TaskAwaiter<IEnumerable<Seldevel.Controller.ClientSentinelInfo>> awaiter;

                            if (instructionStream != 0)
                            {
                                // settings is kept in a field because it is used again after the
                                // await, where locals of this call would not survive.
                                settings = MainWindow.Settings.GetMagHubClientSettings();

                                // The list is seeded from saved settings only when it is empty.
                                // Clones are added, so later edits to the list do not change the
                                // saved records.
                                if (context.Sentinels.Count == 0)
                                {
                                    List<Seldevel.Controller.ClientSentinelInfo> sentinelInfos = settings.SentinelInfos;
                                    if (sentinelInfos != null)
                                    {
                                        // The lock on the settings object is taken here and again
                                        // when the list is rewritten, so the two steps do not
                                        // interleave on the same object.
                                        lock (settings)
                                        {
                                            foreach (Seldevel.Controller.ClientSentinelInfo current in sentinelInfos)
                                            {
                                                Seldevel.Controller.ClientSentinelInfo sentinelInfo2 = current.Clone();
                                                current.IsOnline = false;
                                                context.Sentinels.Add(sentinelInfo2);
                                            }
                                        }
                                        context.TestStore();
                                    }
                                }

                                awaiter = (context.PingServer?.GetSentinels()).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    state = 0;
                                    pendingAwaiter = awaiter;
                                    builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = pendingAwaiter;
                                pendingAwaiter = default;
                                state = -1;
                            }
                            array = awaiter.GetResult();
                            // A null result from the server leaves both the saved settings and
                            // Sentinels unchanged.
                            if (array != null)
                            {
                                lock (settings)
                                {
                                    if (settings.SentinelInfos == null)
                                    {
                                        settings.SentinelInfos = new List<Seldevel.Controller.ClientSentinelInfo>();
                                    }
                                    // Clear plus AddRange makes the saved list equal to the
                                    // server's list before it is saved.
                                    settings.SentinelInfos.Clear();
                                    settings.SentinelInfos.AddRange(array);
                                    Seldevel.Settings.MagHubClientSettings magHubClientSettings3 = MainWindow.Settings.SaveMagHubClientSettings(settings);
                                }

                                // Merge step: existing entries keep their identity and only
                                // IsOnline and Name are copied in. Missing entries are added as
                                // clones of the server record.
                                foreach (Seldevel.Controller.ClientSentinelInfo info in array)
                                {
                                    NodeDictionary match = new NodeDictionary
                                    {
                                        sentinelInfo = info
                                    };
                                    Seldevel.Controller.ClientSentinelInfo element = context.Sentinels.FirstOrDefault(match.PublishGroup);
                                    if (element == null)
                                    {
                                        element = match.sentinelInfo.Clone();
                                        context.Sentinels.Add(element);
                                    }
                                    element.IsOnline = match.sentinelInfo.IsOnline;
                                    element.Name = match.sentinelInfo.Name;
                                }

                                // The loop walks from the last index down, so RemoveAt never
                                // shifts an entry not yet checked. Example: Sentinels [A,B,C]
                                // against server [A,C] keeps C at index 2, removes B at index 1
                                // and keeps A, giving [A,C].
                                ControlManager existing = new ControlManager
                                {
                                    mainWindow = context,
                                    index = context.Sentinels.Count - 1
                                };
                                while (existing.index >= 0)
                                {
                                    if (!array.Any(existing.PublishGroup))
                                    {
                                        context.Sentinels.RemoveAt(existing.index);
                                    }
                                    existing.index--;
                                }

                                context.TestStore();
                            }
                            settings = null;
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.FindAssistant(ex);
                        }
                    }
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }
        /// <summary>
        /// Async body that awaits StreamSettings.PublishGroup for the ephemeral settings and
        /// license. Any failure is routed to ExceptionHandler.
        /// </summary>
        private struct FunctionService : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public MainWindow mainWindow;

            private TaskAwaiter<bool> pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int instructionStream = state;
                MainWindow context = mainWindow;
                try
                {
                    try
                    {
                        TaskAwaiter<bool> awaiter;

                        if (instructionStream != 0)
                        {
                            awaiter = StreamSettings.PublishGroup(ServerInvoker.EphemeralSettings, context.License, true).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = 0;
                                pendingAwaiter = awaiter;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = pendingAwaiter;
                            pendingAwaiter = default;
                            state = -1;
                        }
                        bool result = awaiter.GetResult();
                    }
                    catch (Exception frame2)
                    {
                        ExceptionHandler.FindAssistant(frame2);
                    }
                }
                catch (Exception exception2)
                {
                    state = -2;
                    builder.SetException(exception2);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }
        /// <summary>
        /// Async body that builds an OutlineProvider from the alert system and server, then shows a
        /// PartitionFactory modally over the main window.
        /// </summary>
        private struct DockingPaneScope : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public MainWindow mainWindow;

            private TaskAwaiter<OutlineProvider> pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                MainWindow context = mainWindow;
                try
                {
                    TaskAwaiter<OutlineProvider> awaiter;
                    if (num != 0)
                    {
                        awaiter = OutlineProvider.NavigateControl(context.AlertSystem, context.PingServer).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            pendingAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = pendingAwaiter;
                        pendingAwaiter = default;
                        state = -1;
                    }
                    // Unlike the other state machines here, this one has no inner catch. A failure
                    // in NavigateControl or the dialog goes to builder.SetException.
                    OutlineProvider result = awaiter.GetResult();
                    PartitionFactory dialog = new PartitionFactory(result)
                    {
                        Owner = context
                    };
                    bool? nullable = dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }

        private partial struct ToolboxConverter : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public MainWindow mainWindow;

            /// <summary>
            /// Holds the pending license awaiter across a suspension, in the same way as the other
            /// state machines here.
            /// </summary>
            private TaskAwaiter<Seldevel.Licensing.ILicense> pendingAwaiter;
        }
        #endregion
    }
}
