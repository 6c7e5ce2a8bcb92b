/*
 * Combines the progress of several child ProgressInfo objects into one total and reports it in a
 * throttled way. Add registers a child and hooks its ProgressChanged to a shared recompute. When
 * the child completes, it is unhooked and removed. Recomputing sums the children still registered
 * into TotalProgressInfo under a lock on ProgressInfos. It reports only once the completed
 * fraction moves by at least 0.01 and 100 ms worth of ticks have passed. When the last child
 * leaves, the total is detached and marked complete.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    class DeviceStack
    {
        private ProgressInfo _totalProgressInfo;
        private List<ProgressInfo> _progressInfos = new List<ProgressInfo>();
        /// <summary>
        /// Minimum spacing between reports, compared against the value from
        /// QueueProvider.GetAbsoluteTime.
        /// </summary>
        private static long _minDiffTicks = TimeSpan.FromMilliseconds(100).Ticks;
        /// <summary>
        /// This is the last fraction, on a 0 to 1 scale, that produced a status. For example, after
        /// 0.25 a value of 0.255 is skipped, while 0.26 may report.
        /// </summary>
        private float _totalPercentageReported;
        private const float _minPercentageDiff = 0.01f; // 1.0%
        /// <summary>
        /// Starts at 0, so the first change big enough to count also passes the 100 ms (1,000,000
        /// tick) gap check.
        /// </summary>
        private long _pmLastRefreshed;

        public List<ProgressInfo> ProgressInfos
        {
            get { return _progressInfos; }
            private set { _progressInfos = value; }
        }

        public ProgressInfo TotalProgressInfo
        {
            get { return _totalProgressInfo; }
            private set { _totalProgressInfo = value; }
        }

        /// <summary>
        /// Call this when the total info is already known
        /// </summary>
        public void SetTotalProgressInfo(ProgressInfo totalProgressInfo)
        {
            TotalProgressInfo = totalProgressInfo;
        }

        /// <summary>
        /// Registers a (sub)ProgressInfo for aggregate statistics
        /// </summary>
        public void Add(ProgressInfo progressInfo)
        {
            lock (ProgressInfos)
            {
                ProgressInfos.Add(progressInfo);
            }

            // The handler is kept in a local so the completion callback can unsubscribe this exact
            // delegate.
            CommandSettings rpcMethod = (e) =>
            {
                UpdateProgress(progressInfo);
                return;
            };
            progressInfo.ProgressChanged += rpcMethod;

            progressInfo.CurrentOperationsCompleted += () =>
            {
                // The child is unsubscribed and removed before the recompute, so the total no
                // longer counts it; UpdateProgress takes the same lock again, which Monitor allows
                // on the same thread.
                progressInfo.ProgressChanged -= rpcMethod;
                ProgressInfo parent = null;
                lock (ProgressInfos)
                {
                    ProgressInfos.Remove(progressInfo);
                    UpdateProgress(progressInfo);
                    if (ProgressInfos.Count == 0)
                    {
                        // When the last child leaves, the total is detached under the lock and
                        // signalled only after the lock is released; later UpdateProgress calls
                        // return early because TotalProgressInfo is null.
                        parent = TotalProgressInfo;
                        TotalProgressInfo = null;
                    }
                }

                parent?.SetCurrentOperationCompleted();
            };
        }

        private void UpdateProgress(ProgressInfo progressInfo)
        {
            string status = PackageScope.colorInstance;
            float percentageComplete = 0;
            lock (ProgressInfos)
            {
                if (TotalProgressInfo == null)
                {
                    return;
                }
                // Totals are rebuilt from zero on every call, from the children still registered.
                TotalProgressInfo.TotalOperations = 0;
                TotalProgressInfo.CompletedOperations = 0;

                foreach (var pi in ProgressInfos)
                {
                    TotalProgressInfo.TotalOperations += pi.TotalOperations;
                    TotalProgressInfo.CompletedOperations += pi.CompletedOperations;
                }
                percentageComplete = TotalProgressInfo.CompletedOperations / TotalProgressInfo.TotalOperations;
                // Both checks must pass. If either fails, status keeps its initial
                // PackageScope.colorInstance value.
                if (Math.Abs(_totalPercentageReported - percentageComplete) >= _minPercentageDiff)
                {
                    long msNow = QueueProvider.GetAbsoluteTime();
                    if (msNow - _pmLastRefreshed >= _minDiffTicks)
                    {
                        _pmLastRefreshed = msNow;
                        _totalPercentageReported = percentageComplete;
                        status = string.Format("{0}/{1} operations complete.", TotalProgressInfo.CompletedOperations, TotalProgressInfo.TotalOperations);
                    }
                }
            }

            // The report is made outside the lock, with the fraction scaled to 0 to 100.
            if (status != null)
                TotalProgressInfo.UpdateProgress(percentageComplete * 100, status);
        }
    }
}
