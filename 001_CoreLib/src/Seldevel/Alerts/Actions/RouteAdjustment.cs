/*
 * Asks the collector to add back or remove the final trace hop, as TraceFullRoute says, and tags
 * the change with a timestamped comment. PerformAction takes the timestamp from the trace date
 * converted to UTC, while PerformTestAlert uses the current UTC time.
 */
using CoreLib;
using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class RouteAdjustment : AlertAction
    {
        public RouteAdjustment()
        {
        }

        public override string TypeID => RootContext.Lookup(96220);
        public override string TypeName => RootContext.Lookup(96251);

        /// <summary>
        /// When true, adds back final hop to trace results. When false, removes final hop.
        /// </summary>
        [Setting("true")]
        public bool TraceFullRoute { get; set; }

        /// <summary>
        /// Chooses between two looked-up comment texts according to TraceFullRoute.
        /// </summary>
        private string CommentContent
        {
            get
            {
                return TraceFullRoute ? RootContext.Lookup(96319) : RootContext.Lookup(96284);
            }
        }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            ToggleTraceFinalHop(traceEventArgs.TraceDate.ToUniversalTime());
        }

        protected override void PerformStop()
        {
        }

        protected override void PerformStart()
        {
        }

        public override string PerformTestAlert()
        {
            ToggleTraceFinalHop(DateTime.UtcNow);
            // A test returns an empty string, not null, as its result text.
            return string.Empty;
        }

        private void ToggleTraceFinalHop(DateTime timestamp)
        {
            // The comment text is a looked-up prefix followed by CommentContent.
            Collector.AdjustRoute(TraceFullRoute, new OutlineDictionary(timestamp, RootContext.Lookup(96356) + CommentContent));
        }
    }
}
