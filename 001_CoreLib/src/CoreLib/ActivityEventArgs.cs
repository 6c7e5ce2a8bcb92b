/*
 * Keeps one shared instance whose timer fires every five seconds and walks the trackers registered
 * through NavigateControl. Each live tracker's PublishGroup is called, and references whose
 * targets were collected are dropped. Registration and the walk share trackersLock, so
 * NavigateControl waits while a prune runs. Failures are reported through the PublishGroup event.
 */
namespace CoreLib;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

/// <summary>
/// Periodically asks every registered tracker to prune itself.
/// </summary>
public class ActivityEventArgs
{
    /// <summary>
    /// Read outside the lock in QuoteDrive, so it is volatile.
    /// </summary>
    private static volatile ActivityEventArgs instance;

    /// <summary>
    /// Weak references let a registered tracker be garbage collected; this list does not keep it
    /// alive.
    /// </summary>
    private readonly List<WeakReference<ProcessDictionary>> trackers = new List<WeakReference<ProcessDictionary>>();
    private readonly object trackersLock = new object();

    private const int PruneIntervalSeconds = 5;
    private readonly TimeSpan interval = TimeSpan.FromSeconds(5);

    private Timer timer;

    private ActivityEventArgs()
    {
        // The first tick comes one interval after construction, then every interval; OnTimer
        // ignores the state argument.
        timer = new Timer(OnTimer, 0, interval, interval);
    }

    private static object instanceLock = new object();

    /// <summary>
    /// Raised when pruning the trackers fails.
    /// </summary>
    public event Action<Exception> PublishGroup;

    /// <summary>
    /// The shared instance.
    /// </summary>
    public static ActivityEventArgs QuoteDrive
    {
        get
        {
            if (instance == null)
            {
                lock (instanceLock)
                {
                    // The second check stops two racing threads from each creating an instance
                    // with its own timer.
                    if (instance == null)
                    {
                        instance = new ActivityEventArgs();
                    }
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Registers a tracker that is pruned periodically.
    /// </summary>
    public void NavigateControl(ProcessDictionary tracker)
    {
        lock (trackersLock)
        {
            trackers.Add(new WeakReference<ProcessDictionary>(tracker));
        }
    }

    private void PruneTrackers()
    {
        try
        {
            lock (trackersLock)
            {
                if (!trackers.Any())
                {
                    return;
                }

                // Prune any unused trackers
                var deadTrackers = new List<WeakReference<ProcessDictionary>>();
                // Dead references are gathered first because removing from trackers while
                // enumerating it would throw.
                foreach (var reference in trackers)
                {
                    if (reference.TryGetTarget(out var tracker))
                    {
                        tracker.PublishGroup();
                    }
                    else
                    {
                        deadTrackers.Add(reference);
                    }
                }

                foreach (var reference in deadTrackers)
                {
                    trackers.Remove(reference);
                }
            }
        }
        catch (Exception ex)
        {
            // Handler exceptions are swallowed so none escapes the timer callback.
            try
            {
                PublishGroup?.Invoke(ex);
            }
            catch
            {
            }
        }
    }

    private void OnTimer(object state)
    {
        PruneTrackers();
    }
}
