/*
 * Keeps one DirectoryStack row per hop of a route and refreshes those rows from collector
 * statistics. Callers queue per-host updates (SaveServer) or a full-route request (SaveTextFile).
 * A background worker, started by AllocateFile, waits on updateSignal, pauses to let bursts
 * collect, and then drains the queue in FreeSelection. That pass fetches stats for the focused
 * time window and hands them to UnregisterPlugin, which reshapes and updates rows under syncRoot.
 * FindAssistant then recomputes the set-wide maximum, the zero-sample flag and each row's nearest
 * neighbours with data, and changed rows are reported by index through the QuoteDrive event.
 * DisableDatabase, GetTargetHost and HostHasTimegraph must be assigned before passes can apply
 * stats.
 */
using Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
  public class QueueList
  {
    private XmlFileScope scope;
    private BitmapTable columnDefinitions;
    /// <summary>
    /// Token for passes run on the caller's thread through FreeSelection(). EnableVector cancels
    /// it, and nothing here replaces it.
    /// </summary>
    private CancellationTokenSource updateCancellation = new CancellationTokenSource();
    /// <summary>
    /// Keyed by host id, with key -1 meaning "fetch the whole route". A newer update for the same
    /// host overwrites the older entry, so at most one entry per host waits. Concurrency level 2,
    /// initial capacity 200.
    /// </summary>
    private ConcurrentDictionary<int, DockingPaneTree> pendingUpdates = new ConcurrentDictionary<int, DockingPaneTree>(2, 200);
    private List<DirectoryStack> rows = new List<DirectoryStack>();
    /// <summary>
    /// Guards every read and change of rows made while stats are applied or rows are looked up by
    /// host id.
    /// </summary>
    private object syncRoot = new object();
    /// <summary>
    /// One pass over the queued updates at a time: an immediate pass returns once the worker's
    /// pass, which may have taken its request, is done.
    /// </summary>
    private readonly object passes = new object();
    /// <summary>
    /// Largest Maximum over all rows as of the last FindAssistant, sent with every rowsUpdated
    /// notification.
    /// </summary>
    private float maxRouteLatency = 1.0f;
    /// <summary>
    /// Created signalled, so the worker's first wait returns at once. Several Set calls before a
    /// wait collapse into a single wake-up.
    /// </summary>
    private AutoResetEvent updateSignal = new AutoResetEvent(true);
    private ICollector collector;
    private bool zeroSamplesInSet;
    private bool isRunning;
    private Func<IHost> getTargetHost;
    private Func<IHost, bool> hostHasTimegraph;
    private TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds(50);
    private SolutionStack hostSelected;
    private SelectionStream rowsUpdated;
    private Action<Exception> errorOccurred;
    private CancellationTokenSource workerCancellation;

    public static float pp = 0.005f;

    /// <summary>
    /// A non-null initialRows is copied into a new list; with null the table starts empty.
    /// </summary>
    public QueueList(XmlFileScope scope, BitmapTable colDefs, IEnumerable<DirectoryStack> initialRows = null, float initialMaxRouteLatency = 1.0f)
    {
      this.maxRouteLatency = initialMaxRouteLatency;
      this.scope = scope;
      ColDefs = colDefs;

      if (initialRows != null) this.rows = initialRows.ToList();
    }

    public BitmapQueue GraphTemporals
    {
      get
      {
        return scope.ColumnQueue;
      }
    }

    public TimeSpan StatUpdateDebounceWait
    {
      get
      {
        return statUpdateDebounceWait;
      }
      set
      {
        statUpdateDebounceWait = value;
      }
    }

    /// <summary>
    /// Each accessor swaps the delegate lock-free: it rebuilds the combined delegate from the value
    /// it read and retries if another thread changed the field before CompareExchange.
    /// </summary>
    public event SolutionStack PublishGroup
    {
      add
      {
        SolutionStack initialValue, newValue;
        do
        {
          initialValue = hostSelected;
          newValue = (SolutionStack)Delegate.Combine(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref hostSelected, newValue, initialValue));
      }
      remove
      {
        SolutionStack initialValue, newValue;
        do
        {
          initialValue = hostSelected;
          newValue = (SolutionStack)Delegate.Remove(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref hostSelected, newValue, initialValue));
      }
    }

    /// <summary>
    /// Raised with the current row count, the changed rows keyed by 0-based index, the maximum
    /// latency and the zero-samples flag.
    /// </summary>
    public event SelectionStream QuoteDrive
    {
      add
      {
        SelectionStream initialValue, newValue;
        do
        {
          initialValue = rowsUpdated;
          newValue = (SelectionStream)Delegate.Combine(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref rowsUpdated, newValue, initialValue));
      }
      remove
      {
        SelectionStream initialValue, newValue;
        do
        {
          initialValue = rowsUpdated;
          newValue = (SelectionStream)Delegate.Remove(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref rowsUpdated, newValue, initialValue));
      }
    }

    /// <summary>
    /// Receives exceptions other than cancellation that escape a worker pass; the worker keeps
    /// looping afterwards.
    /// </summary>
    public event Action<Exception> NavigateControl
    {
      add
      {
        Action<Exception> initialValue, newValue;
        do
        {
          initialValue = errorOccurred;
          newValue = (Action<Exception>)Delegate.Combine(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref errorOccurred, newValue, initialValue));
      }
      remove
      {
        Action<Exception> initialValue, newValue;
        do
        {
          initialValue = errorOccurred;
          newValue = (Action<Exception>)Delegate.Remove(initialValue, value);
        } while ((object)initialValue != (object)System.Threading.Interlocked.CompareExchange(ref errorOccurred, newValue, initialValue));
      }
    }

    /// <summary>
    /// Gets the display settings for this dataset.
    /// </summary>
    public Seldevel.Settings.DisplaySettings DisplaySettings
    {
      get
      {
        return scope.DisplaySettings;
      }
    }

    public Func<IHost> GetTargetHost
    {
      get
      {
        return getTargetHost;
      }
      set
      {
        getTargetHost = value;
      }
    }

    public Func<IHost, bool> HostHasTimegraph
    {
      get
      {
        return hostHasTimegraph;
      }
      set
      {
        hostHasTimegraph = value;
      }
    }


    /// <summary>
    /// Gets the number of rows in this dataset.
    /// </summary>
    public int RowCount
    {
      get
      {
        return rows.Count;
      }
    }

    public BitmapTable ColDefs
    {
      get
      {
        return columnDefinitions;
      }

      private set
      {
        columnDefinitions = value;
      }
    }

    public float MaxRouteLatency
    {
      get
      {
        return maxRouteLatency;
      }
    }

    public bool ZeroSamplesInSet
    {
      get
      {
        return zeroSamplesInSet;
      }
    }

    /// <summary>
    /// Starts the background worker that processes the queued updates.
    /// </summary>
    public void AllocateFile()
    {
      // isRunning stops a second start from creating a second worker. Each start gets a fresh
      // cancellation source, and the worker runs on a long-running task that is not kept.
      if (!isRunning)
      {
        isRunning = true;
        workerCancellation = new CancellationTokenSource();
        var task = Task.Factory.StartNew(GenerateServer, TaskCreationOptions.LongRunning);
      }
    }

    public void FindXmlFile()
    {
      // Cancelling here makes the worker leave its loop at its next cancellation check; the
      // signal wakes it if it is blocked on updateSignal.
      isRunning = false;

      workerCancellation?.Cancel();
      // The worker already holds its own reference to the source (see GenerateServer), so clearing
      // the field only lets a later AllocateFile create a new one.
      workerCancellation = null;
      this.updateSignal.Set();

    }

    /// <summary>
    /// Passes return at once while no collector is set.
    /// </summary>
    public void DisableDatabase(ICollector newCollector)
    {
      collector = newCollector;
    }

    public bool FinalDestinationReached
    {
      get
      {
        if (RowCount > 0)
        {
          // Reference comparison: true only when the last hop's host is the very object the target
          // callback returns.
          return rows.Last().Host == GetTargetHost?.Invoke();
        }
        else return false;
      }
    }

    /// <summary>
    /// Returns the live list, so a caller sees, and races with, changes made under syncRoot.
    /// </summary>
    public List<DirectoryStack> UncheckPane()
    {
      return rows;
    }

    /// <summary>
    /// Null or empty stats return before any lock or event. Under the lock, a route in the stats
    /// first resizes and reassigns rows. Each row whose host id appears in the stats is then
    /// updated; for example, stats for hosts 7 and 9, with host 7 at row 2, can only add
    /// updates[2]. Finally FindAssistant recomputes derived values, which may add more rows.
    /// </summary>
    public void UnregisterPlugin(IRouteHostStats stats)
    {
      if (stats.Stats == null) return;
      if (stats.Stats.Count() == 0) return;

      var updates = new Dictionary<int, DirectoryStack>();
      lock (syncRoot)
      {
        if (stats.RouteHosts != null)
        {
          // Change the flow depending if the result we have received is
          // related to the route. If it is, we should recalculate columns
          // (adding or removing hops).
          CloseComponent(stats.RouteHosts, updates);
        }

        // Update the availability status of existing stats in the table
        for (int i = 0; i < rows.Count; i++)
        {
          var item = rows[i];
          var stat = (IRouteHostStat)null;
          stat = stats.Stats.FirstOrDefault(s => item.Host.HostID == s.HostID);
          if (stat != null)
          {
            if (item.FindXmlFile(stat))
            {
              updates[i] = item;
            }
          }
        }

        FindAssistant(updates);
      }

      // Notify the updates
      if (rowsUpdated != null)
      {
        if (updates.Count > 0)
        {
          rowsUpdated(RowCount, updates, maxRouteLatency, zeroSamplesInSet);
        }
      }
    }

    /// <summary>
    /// First pass: rows with Maximum 12, 30 and 18 give maxRouteLatency 30. With no rows, or no row
    /// with packets, zeroSamplesInSet becomes true; an empty table leaves the maximum at 0.
    /// </summary>
    private void FindAssistant(Dictionary<int, DirectoryStack> updates)
    {
      float maxAverage = 0;
      bool noResults = true;
      foreach (var stat in rows)
      {
        if (stat.Maximum > maxAverage)
        {
          maxAverage = stat.Maximum;
        }

        if (stat.TotalPacketCount > 0)
        {
          noResults = false;
        }
      }

      this.maxRouteLatency = maxAverage;
      this.zeroSamplesInSet = noResults;

      // Iterate for each item
      for (int i = 0; i < RowCount; i++)
      {
        NetworkSite prev = null;
        NetworkSite next = null;

        // search for previous that has data in order to use that latency
        // as the starting time for this host.
        for (int j = i - 1; j >= 0; j--)
        {
          if (!float.IsNaN(rows[j].Average))
          {
            if (rows[j].GoodPacketCount > 0)
            {
              prev = new NetworkSite(i - j, rows[j].Average);
              break;
            }
          }
        }
        for (int j = i + 1; j < RowCount; j++)
        {
          if (!float.IsNaN(rows[j].Average))
          {
            if (rows[j].GoodPacketCount > 0)
            {
              next = new NetworkSite(j - i, rows[j].Average);
              break;
            }
          }
        }
        // The four checks are separate ifs, so all of them run and the row is recorded if any
        // reports a change.
        bool updated = rows[i].DisableDatabase(prev, next);
        if (rows[i].UncheckPane(maxAverage))
        {
          updated = true;
        }
        if (rows[i].QuoteBookmark(noResults))
        {
          updated = true;
        }
        if (rows[i].UnregisterPlugin(HostHasTimegraph(rows[i].Host)))
        {
          updated = true;
        }
        if (updated)
        {
          updates[i] = rows[i];
        }
      }
    }

    /// <summary>
    /// The collector's host list sets the row count. Extra rows are removed from the end, and
    /// missing rows are appended with 1-based numbers RowCount + 1. For example, 5 rows and 3 hosts
    /// drop rows 4 and 5, while 3 rows and 5 hosts add rows numbered 4 and 5.
    /// </summary>
    private void CloseComponent(int[] routeHosts, Dictionary<int, DirectoryStack> updates)
    {
      var hosts = this.collector.GetHosts(routeHosts);

      int requiredHops = hosts.Length;

      while (RowCount > requiredHops)
      {
        this.rows.RemoveAt(RowCount - 1);
      }
      while (RowCount < requiredHops)
      {
        var current = new DirectoryStack(RowCount + 1);
        current.QuoteDrive();
        this.rows.Add(current);
      }

      Seldevel.Model.IHost target = GetTargetHost();
      // reallocate results to available buffer
      for (ushort i = 0; i < RowCount; i++)
      {
        var current = this.rows[i];

        var host = hosts[i];

        current.Collector = this.collector;
        // Gives row i hop i + 1, marks it when its host is the target, and records it only if the
        // row reports a change.
        if (current.PublishGroup(i + 1, (host == target), host))
        {
          updates[i] = current;
        }
      }

      // Applies the maximum and zero-sample values from before this update. The results are not
      // recorded here, because the FindAssistant call that follows recomputes both and records
      // changed rows.
      foreach (var r in this.rows)
      {
        bool dummy = r.UncheckPane(MaxRouteLatency);
        bool dummy2 = r.QuoteBookmark(ZeroSamplesInSet);
      }

    }

    /// <summary>
    /// Reports the first row with this host id as a one-row update without changing it; an unknown
    /// id raises nothing.
    /// </summary>
    public void ClearMenuItem(int hostId, bool flag)
    {
      var update = (Dictionary<int, DirectoryStack>)null;

      lock (syncRoot)
      {
        for (int i = 0; i < rows.Count; i++)
        {
          if (rows[i].Host.HostID == hostId)
          {
            update = new Dictionary<int, DirectoryStack>()
            {
              { i, rows[i] }
            };
            break;
          }
        }
      }

      if (update != null && rowsUpdated != null)
      {
        rowsUpdated(RowCount, update, maxRouteLatency, zeroSamplesInSet);
      }
    }

    public void SearchBookmark(int hostId, string name, string comment)
    {
      var update = (Dictionary<int, DirectoryStack>)null;

      lock (syncRoot)
      {
        for (int i = 0; i < rows.Count; i++)
        {
          if (rows[i].Host.HostID == hostId)
          {
            if (rows[i].PublishGroup(name, comment))
            {
              update = new Dictionary<int, DirectoryStack>()
              {
                { i, rows[i] }
              };
              break;
            }
          }
        }
      }

      if (update != null && rowsUpdated != null)
      {
        rowsUpdated(RowCount, update, maxRouteLatency, zeroSamplesInSet);
      }
    }

    public void IncreasePlugin(int targetRow, int value)
    {
    }

    /// <summary>
    /// Copies rows under the lock and runs the timegraph checks outside it. Indexes in updates
    /// refer to that copy.
    /// </summary>
    public void ResolveBitmap()
    {
      var updates = new Dictionary<int, DirectoryStack>();

      List<DirectoryStack> stats;
      lock (syncRoot)
      {
        stats = rows.ToList();
      }

      for (int j = 0; j < stats.Count; j++)
      {
        DirectoryStack item = stats[j];
        if (item.UnregisterPlugin(HostHasTimegraph(item.Host)))
        {
          updates.Add(j, item);
        }
      }

      if (updates.Count > 0 && rowsUpdated != null)
      {
        rowsUpdated(RowCount, updates, maxRouteLatency, zeroSamplesInSet);
      }
    }

    /// <summary>
    /// row is a 0-based index that must be in range; subscribers get the host and its 1-based hop.
    /// </summary>
    public void ClearIcon(int row)
    {
      hostSelected(rows[row].Host, row + 1);
    }

    /// <summary>
    /// Matches hosts by reference. A result of 0 means not found, since hops are numbered from 1.
    /// </summary>
    public int DeleteVector(IHost host)
    {
      foreach (var h in rows)
      {
        if (h.Host == host)
        {
          return h.Hop;
        }
      }
      return 0;
    }

    /// <summary>
    /// One queued entry: the sample date and, when the server sent one, the route.
    /// </summary>
    public class DockingPaneTree
    {
      private DateTime statDate;
      private int[] route;

      public DateTime StatDate
      {
        get
        {
          return statDate;
        }

        set
        {
          statDate = value;
        }
      }

      public int[] Route
      {
        get
        {
          return route;
        }

        set
        {
          route = value;
        }
      }
    }

    /// <summary>
    /// Enqueues an update to the hosts status that should take proper
    /// effects when the queue is processed.
    /// </summary>
    /// <param name="hostId">The host identifier that should be updated.</param>
    /// <param name="statDate">The date of the sample result.</param>
    /// <param name="route">The route being used for the host.</param>
    public void SaveServer(int hostId, DateTime statDate, int[] route)
    {
      this.pendingUpdates[hostId] = new DockingPaneTree() { StatDate = statDate, Route = route };
      this.updateSignal.Set();
    }

    /// <summary>
    /// Replaces the queued updates with a request for the full route
    /// that should take proper effects when the queue is processed.
    /// </summary>
    /// <param name="statDate">The date of the sample result.</param>
    public void SaveTextFile(DateTime statDate)
    {
      // Per-host entries are dropped because the full-route fetch covers every host.
      this.pendingUpdates.Clear();
      this.pendingUpdates[-1] = new DockingPaneTree() { StatDate = statDate };
      this.updateSignal.Set();
    }

    /// <summary>
    /// Requests the full route and processes the queue immediately.
    /// </summary>
    /// <param name="statDate">The date of the sample result.</param>
    public void FormatImage(DateTime statDate)
    {
      // Runs the pass on the caller's thread; if the worker is mid-pass, the lock on passes makes
      // this wait for it.
      SaveTextFile(statDate);
      FreeSelection();
    }

    public void FreeSelection()
    {
      lock (passes) FreeSelection(this.updateCancellation.Token);
    }

    /// <summary>
    /// Works on a snapshot and claims each entry with TryRemove, skipping entries already gone. A
    /// -1 entry switches to a full-route fetch and stops the scan, leaving later entries queued for
    /// the next pass. An unknown host with no route also forces a full fetch. Among entries with a
    /// later date than any seen before, the last one carrying a route supplies it. For example,
    /// (host 4, earlier, route A) followed by (host 6, later, no route) keeps route A.
    /// </summary>
    private void FreeSelection(CancellationToken cancellationToken)
    {
      if (collector == null) return;

      DateTime rightDate;
      DateTime leftDate;

      var updatedIDs = new List<int>();
      var updatedHostRoutes = this.pendingUpdates.ToArray();

      var minDate = DateTime.MinValue;
      var useFullRoute = false;
      int[] route = null;
      for (int i = 0; i < updatedHostRoutes.Length; i++)
      {
        var updatedHostRoute = updatedHostRoutes[i];
        DockingPaneTree dt;
        if (!this.pendingUpdates.TryRemove(updatedHostRoute.Key, out dt)) continue;

        if (updatedHostRoute.Key == -1)
        {
          useFullRoute = true;
          break;
        }
        updatedIDs.Add(updatedHostRoute.Key);

        if (rows.FirstOrDefault(p => p.Host.HostID == updatedHostRoute.Key) == null)
        {
          if (dt.Route == null)
          {
            useFullRoute = true;
            break;
          }
        }

        if (Nullable.Compare<DateTime>(dt.StatDate, minDate) > 0)
        {
          minDate = dt.StatDate;

          // use route from queue (only if the server has specified it)
          if (dt.Route != null)
          {
            route = dt.Route;
          }
        }
      }

      // The stats window is the focus range of the scope's column queue.
      rightDate = this.scope.ColumnQueue.FocusRightTime;
      leftDate = this.scope.ColumnQueue.FocusLeftTime;

      if (useFullRoute)
      {
        using (var stats = collector.GetTraceStats(leftDate, rightDate, ColDefs.StatDefs.GetStatDefIDs()))
        {
          // Cancellation is checked after the fetch and before any row changes; the using block
          // still disposes the result.
          if (cancellationToken.IsCancellationRequested) return;

          if (stats != null)
          {
            stats.SetStatDefs(ColDefs.StatDefs);
            // The queued route is used only when the collector's result carries none.
            if (stats.RouteHosts == null) stats.RouteHosts = route;
            UnregisterPlugin(stats);
          }
        }
      }
      else if (updatedIDs.Count > 0)
      {
        // Fetches only the hosts claimed from the queue in this pass.
        using (var stats = collector.GetTraceStatsByHostIDs(updatedIDs.ToArray(), leftDate, rightDate, ColDefs.StatDefs.GetStatDefIDs()))
        {
          if (cancellationToken.IsCancellationRequested) return;

          if (stats != null)
          {
            stats.SetStatDefs(ColDefs.StatDefs);
            if (stats.RouteHosts == null) stats.RouteHosts = route;
            UnregisterPlugin(stats);
          }
        }
      }
    }

    private void GenerateEditor(CancellationTokenSource cancellation)
    {
      TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(4055));

      ManualResetEvent mre = new ManualResetEvent(false);

      while (!cancellation.IsCancellationRequested)
      {
        try
        {
          if (this.StatUpdateDebounceWait.Ticks > 0)
          {
            // mre is never set, so this is a fixed pause of StatUpdateDebounceWait, skipped in
            // instant mode. It lets rapid SaveServer calls gather into one pass.
            if (!this.GraphTemporals.InstantTraceGraphHostUpdates) mre.WaitOne(this.StatUpdateDebounceWait);
          }

          this.updateSignal.WaitOne();

          if (cancellation.IsCancellationRequested) return;
          // A wake-up with nothing queued, or with no collector, goes straight back to waiting.
          if (collector == null || pendingUpdates.Count == 0) continue;
          if (collector.GetStatus() == CollectorStatus.Closed)
          {
            // A closed collector ends the worker for good; isRunning stays true.
            break;
          }

          lock (passes) FreeSelection(cancellation.Token);
        }
        catch (OperationCanceledException)
        {
          return;
        }
        catch (Exception ex)
        {
          errorOccurred(ex);
        }
      }
    }

    public void EnableVector()
    {
      this.updateSignal.Set();

      // Wakes the worker and cancels both tokens, so the worker and any running immediate pass
      // stop at their next check. Unlike FindXmlFile, isRunning stays set, so AllocateFile will
      // not start a new worker.
      updateCancellation.Cancel();
      workerCancellation?.Cancel();
    }

    /// <summary>
    /// Passes the source read when the task starts, so later changes to the field do not reach this
    /// loop.
    /// </summary>
    private void GenerateServer()
    {
      GenerateEditor(workerCancellation);
    }
  }
}
