/*
 * Adds the alert's host to, or removes it from, the summary named by SummaryID, depending on
 * AddToSummary. PerformAction first sets a result description and then calls DoAddOrRemove. A
 * ModifySummaryException replaces that description with its own message, while any other exception
 * goes to TriggerContextException. PerformTestAlert calls DoAddOrRemove directly, so every failure
 * reaches its caller.
 */
using CoreLib;
using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Marks the two configuration failures raised by DoAddOrRemove, an empty SummaryID and an
    /// unknown summary, so that PerformAction shows them as text instead of raising them.
    /// </summary>
    public class ModifySummaryException : Exception
    {
        public ModifySummaryException() : base() { }
        public ModifySummaryException(string message) : base(message) { }
        public ModifySummaryException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ModifySummary : AlertAction
    {
        public ModifySummary()
        {
        }

        public override string TypeID => RootContext.Lookup(95741);
        public override string TypeName => RootContext.Lookup(95768);

        [Setting("true")]
        public bool AddToSummary { get; set; }

        [Setting]
        public string SummaryID { get; set; }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // The description joins one of two looked-up texts chosen by AddToSummary, a looked-up
            // separator and the SummaryID.
            LastPerformResultDescription = (AddToSummary ? RootContext.Lookup(73611) : RootContext.Lookup(95797)) + RootContext.Lookup(95812) + SummaryID;

            try
            {
                DoAddOrRemove(Collector.CollectorID, Host.HostID);
            }
            catch (ModifySummaryException mse)
            {
                LastPerformResultDescription = mse.Message;
            }
            catch (Exception ex)
            {
                TriggerContextException(ex);
            }
        }

        private void DoAddOrRemove(string collectorID, int hostID)
        {
            // Null and empty IDs both fail here, before any lookup is made.
            if (string.IsNullOrEmpty(SummaryID))
                throw new ModifySummaryException(RootContext.Lookup(95841));

            ISummary summary = PingServer.FindSummaryByUniqueID(SummaryID);

            if (summary == null)
                throw new ModifySummaryException(RootContext.Lookup(95936) + SummaryID + RootContext.Lookup(95957));

            // The host is identified by the pair of collector ID and host ID.
            if (AddToSummary)
                summary.AddHost(collectorID, hostID);
            else
                summary.RemoveHost(collectorID, hostID);
        }

        public override string PerformTestAlert()
        {
            //this one will throw on error. seems fine
            DoAddOrRemove(Collector.CollectorID, Host.HostID);

            // A successful test returns null as its result text.
            return null;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }
    }
}
