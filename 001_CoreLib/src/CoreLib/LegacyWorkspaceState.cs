using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.ViewModel;

namespace CoreLib
{
    /// <summary>
    /// Holds the results of one import: every target's outcome in queue order, and every summary
    /// that was built.
    /// </summary>
    public class AssemblyLoader   
    {
        /// <summary>Gets information about each collector, which was created
        /// by <see cref="DockingPaneManager.ImportAsync"/>.</summary>
        public List<ActivityLoader> ImportTargetResults { get; private set; } = new List<ActivityLoader>();

        /// <summary>Gets information about each summary, which was created
        /// by <see cref="DockingPaneManager.ImportAsync"/>.</summary>
        public List<PackageProvider> ImportSummaryResults { get; private set; } = new List<PackageProvider>();
    }
    /// <summary>
    /// Result for one target: exactly one of Collector and Exception is set.
    /// </summary>
    public class ActivityLoader
    {
        /// <summary>Gets or sets the legacy settings file entry, which this
        /// collector was created from, if any.</summary>
        public MethodTable LegacyTarget { get; set; }

        /// <summary>Gets or sets <see cref="Seldevel.Controller.ICollector"/> which was found from
        /// a history file, or newly created.</summary>
        public Seldevel.Controller.ICollector Collector { get; set; }

        /// <summary>Gets or sets a non-empty value if the task was not successful.</summary>
        public Exception Exception { get; set; }
        /// <summary>Gets the hosts, whose time graphs are visible.</summary>
        public List<Seldevel.Model.IHost> VisibleTimeGraphs { get; private set; } = new List<Seldevel.Model.IHost>();
    }

    /// <summary>
    /// Result for one summary together with the settings it was built from.
    /// </summary>
    public class PackageProvider
    {
        /// <summary>Gets or sets the legacy settings file entry, which this
        /// summary was created from, if any.</summary>
        public ServerLayout LegacySummary { get; set; }

        /// <summary>Gets or sets <see cref="Seldevel.Model.ISummary"/>.</summary>
        public Seldevel.Model.ISummary Summary { get; set; }

        /// <summary>Gets the collectors and hosts from the targets used to build this summary.</summary>
        public List<(Seldevel.Controller.ICollector, Seldevel.Model.IHost)> SummaryItems { get; private set; } = new List<(Seldevel.Controller.ICollector, Seldevel.Model.IHost)>();

        /// <summary>Gets the collectors and hosts, whose time graphs are visible in this summary.</summary>
        public List<(Seldevel.Controller.ICollector, Seldevel.Model.IHost)> VisibleTimeGraphs { get; private set; } = new List<(Seldevel.Controller.ICollector, Seldevel.Model.IHost)>();
    }
}
