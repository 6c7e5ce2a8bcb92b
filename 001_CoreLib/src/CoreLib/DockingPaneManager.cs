using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.ViewModel;

namespace CoreLib
{
    /// <summary>Handles the initialization or restoration of a group of collectors and summaries, which
    /// may or may not have already been defined. Lazily initialized upon request.</summary>
    public class DockingPaneManager : WindowSet
    {
        /// <summary>
        /// Creates, loads and deletes the sessions and summaries that this instance restores.
        /// </summary>
        private readonly IPingServer RootNode;
        private readonly string RestorePath;
        private readonly Queue<MethodTable> Targets;
        private readonly Queue<ServerLayout> Summaries;
        /// <summary>
        /// When false, archives are never read and every target gets a new collector, even if its
        /// archive file exists.
        /// </summary>
        private readonly bool IsName;
        /// <summary>
        /// Zero-based position of the target being restored; progress messages show it as index + 1
        /// of Count.
        /// </summary>
        private int index;

        /// <summary>Initializes a new instance of the <see cref="DockingPaneManager" /> class with the specified
        /// collection of targets and summary definitions.</summary>
        public DockingPaneManager(string restorePath, ComponentList components, IPingServer rootNode, bool nameAvailable)
        {
            RootNode = rootNode;
            RestorePath = restorePath;
            // Count is fixed here and does not shrink as the queue is drained, so progress reads
            // as "n of Count".
            Count = components.Targets.Count();
            Targets = new Queue<MethodTable>(components.Targets);
            Summaries = new Queue<ServerLayout>(components.Summaries);
            IsName = nameAvailable;
            // The import runs only once, on the first access to ImportTask.Value; later reads
            // return the same task.
            ImportTask = new Lazy<Task<AssemblyLoader>>(ImportAsync);
        }

        /// <summary>Gets a <see cref="Lazy{T}"/> wrapper around <see cref="DockingPaneManager.ImportAsync"/>, which
        /// can be used to start creation of all pieces and release them back to the caller when ready.</summary>
        public Lazy<Task<AssemblyLoader>> ImportTask { get; private set; }

        /// <summary>Gets a <see cref="Task"/> containing the shared job to create all collectors and summaries,
        /// which is started automatically the first time <see cref="ImportTask" />.Value is accessed. This can
        /// be used to asynchronously wait until all initial work is finished somewhere else in application code.</summary>
        public Task BatchTask { get { return ImportTask.Value; } }

        /// <summary>Gets the number of collectors to be created when <see cref="ImportAsync"/> is called.</summary>
        public Int32 Count { get; set; }

        /// <summary>Raised with a final status message, when all collectors and summaries have been created
        /// or the work was cancelled.</summary>
        public event StreamSerializer ImportFinished;

        /// <summary>Raised when a collector could not be created, with a message naming the target and the
        /// exception. Such errors are not thrown, so that the remaining targets can still be restored.</summary>
        public event PathSettings TargetFailed;

        /// <summary>Raised while a collector is loaded from an archive, to pass back an updated status
        /// message and percent complete.</summary>
        public event CommandSettings ProgressChanged;

        /// <summary>Raised to report a status message while a collector is loaded from an archive.</summary>
        public event LineEventArgs StatusMessageChanged;
        event CommandSettings WindowSet.PublishGroup { add => ProgressChanged += value; remove => ProgressChanged -= value; }
        event LineEventArgs WindowSet.QuoteDrive { add => StatusMessageChanged += value; remove => StatusMessageChanged -= value; }
        event PathSettings WindowSet.NavigateControl { add => TargetFailed += value; remove => TargetFailed -= value; }
        event StreamSerializer WindowSet.AllocateFile { add => ImportFinished += value; remove => ImportFinished -= value; }

        /// <summary>Gets a source to notify initialization routines when the user wants to abort long tasks.</summary>
        public CancellationTokenSource CancelToken { get; private set; } = new CancellationTokenSource();

        /// <summary>Gets the last status message set by <see cref="DockingPaneManager"/> when performing
        /// long initialization/restore work.</summary>
        public String LastStatusMessage { get; private set; }

        /// <summary>Handles progress notifications while an archive is loaded and forwards them
        /// to the events exposed to the user of <see cref="DockingPaneManager"/>.</summary>
        private void OnLoadProgressChanged(IProgressChangedEventArgs e, String name)
		{
			// Null status messages pass straight through, so only a real message is formatted with
			// position and name, and only then replaces LastStatusMessage.
			String message = e.StatusMessage;
			if (message != null)
			{
				message = String.Format(Seldevel.Data.GuidMenu.PacketCaption4, index + 1, Count, name, e.StatusMessage);
			}
			if (message != null)
			{
				LastStatusMessage = message;
				StatusMessageChanged?.Invoke(message);
			}
			// Percent is forwarded even without a message, so a progress bar keeps moving between
			// status texts.
			ProgressChanged?.Invoke(new Seldevel.Model.ProgressChangedEventArgs { StatusMessage = message, ProgressPercent = e.ProgressPercent});
        }

        /// <summary>Imports each target either from its archive, if this instance is configured for
        /// deserialization and the archive can be read, or creates a new collector for it; then builds
        /// the summaries and starts the collectors.</summary>
        private AssemblyLoader ImportAll()
        {
            var importData = new AssemblyLoader();

            while (Targets.Count > 0)
            {
                // Cancellation reports the cancelled status and returns the partial results; the
                // throw after it is reached only if cancellation comes in between the two checks.
                if (CancelToken.IsCancellationRequested)
                {
                    ImportFinished?.Invoke(Seldevel.Data.GuidMenu.PacketCaption10);
                    return importData;
                }
                CancelToken.Token.ThrowIfCancellationRequested();

                var legacyTarget = Targets.Dequeue();
                var result = ImportTarget(legacyTarget);
                // Advanced after each target, whether it failed or not, so the next target's
                // messages show the next position.
                index++;
                importData.ImportTargetResults.Add(result);

                // A failed target is recorded and reported but does not stop the loop; the
                // remaining targets are still restored.
                if (result.Exception != null)
                {
                    TargetFailed?.Invoke(String.Concat(Seldevel.Data.GuidMenu.PacketCaption11, legacyTarget.TargetName), result.Exception);
                }
            }

            ISquad pp2 = RootNode.GetRunningSquad();

            while (Summaries.Count > 0)
            {
                if (CancelToken.IsCancellationRequested)
                {
                    ImportFinished?.Invoke(Seldevel.Data.GuidMenu.PacketCaption10);
                    return importData;
                }
                CancelToken.Token.ThrowIfCancellationRequested();

                var legacySummary = Summaries.Dequeue();
                ISummary summary;

                // An all-targets summary is the shared one from the root node and gets no hosts
                // added; any other value creates a new named summary.
                if (legacySummary.AllTargets == 1)
                    summary = RootNode.GetAllTargetsSummary();
                else
                    summary = RootNode.CreateNewSummary(legacySummary.SummaryCaption);

                var result = new PackageProvider
                {
                    Summary = summary,
                    LegacySummary = legacySummary,
                };

                importData.ImportSummaryResults.Add(result);

                foreach (var tie in legacySummary.Targets)
                {
                    // Targets that failed or never loaded have no collector and are left out of
                    // the summary without an error.
                    var c = importData.ImportTargetResults.FirstOrDefault(m => m.LegacyTarget.UniqueID == tie.TargetID)?.Collector;
                    if (c != null)
                    {
                        if (legacySummary.AllTargets != 1)
                            summary.AddHost(c.CollectorID, c.TargetHost.HostID);

                        result.SummaryItems.Add((c, c.TargetHost));
                    }
                }
            }

            // Runs after all summaries exist, because a time graph's host ID is matched against
            // targets from every summary, not just its own.
            foreach (var summaryResult in importData.ImportSummaryResults)
            {
                foreach (var timeGraph in summaryResult.LegacySummary.TimeGraphs)
                {
                    // Takes the first target with this host ID across all summaries; if two
                    // targets share a host ID, the earlier one wins.
                    var tie = importData.ImportSummaryResults.SelectMany(itie => itie.LegacySummary.Targets).FirstOrDefault(i => i.HostID == timeGraph.HostID);
                    var targetID = tie?.TargetID;
                    if (targetID != null)
                    {
                        var o = importData.ImportTargetResults.FirstOrDefault(k => k.LegacyTarget.UniqueID == targetID);
                        if (o != null)
                        {
                            if (o.Collector != null)
                                summaryResult.VisibleTimeGraphs.Add((o.Collector, o.Collector.TargetHost));
                        }
                    }
                }
            }

            // Collectors start only after every summary is built, and paused targets stay stopped.
            foreach (var result in importData.ImportTargetResults.Where(m => m.Collector != null && !m.LegacyTarget.TargetPaused))
            {
                var status = result.Collector.Start();
            }

            ImportFinished?.Invoke(Seldevel.Data.GuidMenu.PacketCaption12);

            return importData;
        }

        private ActivityLoader ImportTarget(MethodTable target)
        {
            try
            {
				ICollector collector = null;
				var sessionID = target.PublishGroup();

                try
                {
                    // The session ID is reused, so any session still registered under it is
                    // removed first.
                    RootNode.DeleteSession(sessionID);
                }
                catch
                {
                    // Fresh session is needed, ignore errors deleting the old one
                }

                var name = string.Concat(target.IP, Seldevel.Data.GuidMenu.DetectorCaption3, target.TargetName);
                var sessionPath = string.Concat(RestorePath ?? string.Empty, Seldevel.Data.GuidMenu.PacketCaption13, target.WorkspaceDataFile ?? string.Empty);
                byte[] data = null;

                // The archive is read only when archives are enabled and the file can be read;
                // otherwise a new collector is created from the target's address.
                if (IsName && Utils.MenuItemCollectionSymbolDictionary.QuoteBookmark(sessionPath, out data))
                {
                    var progress = RootNode.CreateProgressInfo();
                    progress.ProgressChanged += (n) => OnLoadProgressChanged(n, target.TargetName);

                    // Cancelling the token cancels the load in progress; once the load returns,
                    // progress is set to null so a late cancel does nothing.
                    using (CancelToken.Token.Register(() => progress?.Cancel()))
                    {
                        var info = RootNode.LoadPP2(data, progress.LoaderID, -1, true, sessionID, name, false);
                        progress = null;
						CancelToken.Token.ThrowIfCancellationRequested();
                        collector = RootNode.GetCollectorByID(info);
                    }
                }
                else
                {
                    // Throws on an invalid address; the outer catch turns that into a failed
                    // result for this target only.
                    var ipAddress = IPAddress.Parse(target.IP);

                    var info = RootNode.CreateNewTrace(name, ipAddress, target.Dns, null, default(TimeSpan), sessionID, false);
                    collector = RootNode.GetCollectorByID(info);
                }

                // A cancel arriving during creation fails this target through the outer catch, and
                // the outer loop then stops at its next check.
                CancelToken.Token.ThrowIfCancellationRequested();

                var persistence = collector.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
                return new ActivityLoader
                {
                    LegacyTarget = target,
                    Collector = collector,
                };
            }
            catch (Exception ex)
            {
                return new ActivityLoader
                {
                    LegacyTarget = target,
                    Exception = ex,
                };
            }
        }

        /// <summary>Starts a task which can be used to restore every collector and summary over many
        /// asynchronous steps, and raise relevant events to the user of this class.</summary>
        private Task<AssemblyLoader> ImportAsync()
        {
            // Runs on a thread-pool thread so that the caller is not blocked.
            return Task.Run<AssemblyLoader>(RunImport);
        }

        /// <summary>Runs the whole import synchronously; called on a worker thread by <see cref="ImportAsync"/>.</summary>
        /// <returns>The results for all collectors and summaries.</returns>
        private AssemblyLoader RunImport()
        {
            var data = ImportAll();
            return data;
        }
    }
}
