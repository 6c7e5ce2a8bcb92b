using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// The licence's scheduler: runs each named callback at its time (a session timeout, a
    /// renewal, a revalidation at expiry). Exceptions from a callback go to PublishGroup.
    /// </summary>
    public class PaneManager
    {
        private static readonly TimeSpan LongestWait = TimeSpan.FromDays(24);
        private readonly object sync = new object();
        private readonly Dictionary<Timer, (DateTime at, string name)> scheduled = new Dictionary<Timer, (DateTime, string)>();

        public event Action<Exception> PublishGroup;

        /// <summary>
        /// Runs <paramref name="callback"/> once at <paramref name="at"/> (local time); a time in
        /// the past runs it at once.
        /// </summary>
        public void NavigateControl(DateTime at, Action callback, string name)
        {
            lock (sync)
            {
                Timer timer = null;
                timer = new Timer(_ => Fire(timer, at, callback), null, Timeout.Infinite, Timeout.Infinite);
                scheduled.Add(timer, (at, name));
                Arm(timer, at);
            }
        }

        /// <summary>
        /// Drops every scheduled callback.
        /// </summary>
        public void FindXmlFile()
        {
            lock (sync)
            {
                foreach (var timer in scheduled.Keys)
                    timer.Dispose();
                scheduled.Clear();
            }
        }

        /// <summary>
        /// The scheduled callbacks as text, one "name: time" per entry, soonest first.
        /// </summary>
        public string DisableDatabase()
        {
            lock (sync)
            {
                return string.Join(Environment.NewLine, scheduled.Values.OrderBy(s => s.at).Select(s => s.name + ": " + s.at.ToString("g")));
            }
        }

        private static void Arm(Timer timer, DateTime at)
        {
            var wait = at - DateTime.Now;
            if (wait < TimeSpan.Zero)
                wait = TimeSpan.Zero;
            timer.Change(wait > LongestWait ? LongestWait : wait, Timeout.InfiniteTimeSpan);
        }

        private void Fire(Timer timer, DateTime at, Action callback)
        {
            lock (sync)
            {
                if (!scheduled.ContainsKey(timer))
                    return;
                // Waits longer than a timer allows are taken in steps.
                if (at > DateTime.Now)
                {
                    Arm(timer, at);
                    return;
                }
                scheduled.Remove(timer);
                timer.Dispose();
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                PublishGroup?.Invoke(e);
            }
        }
    }
}
