using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.ViewModel
{
    /// <summary>Specifies configuration options for a single time graph.</summary>
    public class TraceWindowDetails : WindowDetails
    {
        /// <summary>Gets or sets the report IDs, which this window contains.</summary>
        public List<Int32> TimeGraphHostIDs { get; set; } = new List<Int32>();

        /// <summary>Gets or sets the GUID of the session, to which this window belongs.</summary>
        public String SessionID { get; set; }
    }

    /// <summary>Specifies configuration options for a summary window.</summary>
    public class SummaryWindowDetails : WindowDetails
    {
        /// <summary>Gets or sets the items, from which to source data for this summary.</summary>
        public List<SummaryHostDetails> Items { get; set; } = new List<SummaryHostDetails>();

        /// <summary>Gets a value indicating whether the window contains all targets, as opposed to just
        /// the reports specified in <see cref="Items"/>.</summary>
        public Boolean IsAllTargets { get; set; }

        /// <summary>Gets or sets the string, which identifies the summary to which the window belongs,
        /// so that it can be found again in a reloaded session.</summary>
        public String SummaryUniqueID { get; set; }

        /// <summary>
        /// Gets or sets the trace interval saved with the window. Like the view period and focus
        /// period, it should agree with the restored summary, so that reloading does not change
        /// what the window shows.
        /// </summary>
        public Double TraceInterval { get; set; }
    }

    /// <summary>Specifies a target-primary combination for use within a summary window.</summary>
    public class SummaryHostDetails
    {
        /// <summary>Gets or sets the GUID of a session, in which this report resides.</summary>
        public String SessionID { get; set; }

        /// <summary>
        /// Gets or sets the report ID within the session given by SessionID; the ID is only unique
        /// together with that session.
        /// </summary>
        public Int32 HostID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this report's time graph is shown in the summary
        /// window as well as its row.
        /// </summary>
        public Boolean ShowTimeGraph { get; set; }
    }

    /// <summary>Specifies configuration options for any window, which supports save and restore.</summary>
    public class WindowDetails
    {
        /// <summary>Gets or sets the bounds of the window in screen coordinates.</summary>
        public Seldevel.Common.SeldevelRect WindowPosition { get; set; }

        /// <summary>Gets or sets the position of the splitter component within the window.</summary>
        public Single SplitterBarLocation { get; set; }

        /// <summary>Gets or sets information about the displayed columns and their sizes within the window.</summary>
        public CoreLib.SelectionDictionary ColumnDisplayStates { get; set; }

        /// <summary>Gets or sets a <see cref="TimeSpan"/> representing the amount of history, which was 
        /// displayed when the window was previously saved. The same value might also exist within a
        /// <see cref="Controller.ICollector"/> or <see cref="Model.ISummary"/>, which can cause unwanted side effects
        /// within <see cref="WorkspaceState"/> if they don't match.</summary>
        public TimeSpan TimeGraphViewPeriod { get; set; }

        /// <summary>Gets or sets a number representing the width of time graph, which was displayed within the
        /// window when it was previously saved. Smaller values represent less time; larger values represent
        /// more time, exponentially. The same value might also exist within a
        /// <see cref="Controller.ICollector"/> or <see cref="Model.ISummary"/>, which can cause unwanted side effects
        /// within <see cref="WorkspaceState"/> if they don't match.</summary>
        public double FocusPeriod { get; set; }
    }
}
