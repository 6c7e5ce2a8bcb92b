namespace LocalizationResources
{
    /// <summary>
    /// The user-interface texts that have readable names, in English.
    /// </summary>
    public static class Strings
    {
        public const string BarChartPacketLossLegend = "Loss > {0} ms";
        public const string CloudConnectSyncDialogMessage = "Cloud connect sync";
        public const string EditionNameFree = "Free";
        public const string EditionNameStandard = "Standard";
        public const string EditionNamePro = "Professional";
        public const string InvalidTraceTarget = "Invalid trace target";
        public const string InvalidTraceTargetTip = "Invalid trace target tip";
        public const string ScreenShotFooterText = "Version {0} {1}";
        public const string ScreenShotHeaderIPLabel = "IP:";
        public const string ScreenShotHeaderSamplesTimed = "Samples:";
        public const string ScreenShotHeaderSummaryLabel = "Summary:";
        public const string ScreenShotHeaderSummaryTargetCountLabel = "Targets:";
        public const string ScreenShotHeaderTargetLabel = "Target:";
        public const string TimeGraphHeaderRightMargin = "Latency (ms)";
        public const string TimeGraphHistoryAnalysisNag = "Time graph history analysis";
        public const string TimeGraphHopLabel = "Hop";
        public const string TimeGraphLatencyAxisLabel = "Latency (ms)";
        public const string TimeGraphLatencyAxisLabelShort = "ms";
        public const string TimeGraphPacketLabelRightMargin = "Packet Loss %";
        public const string TimeGraphPacketLossLabel = "Packet Loss %";
        public const string TimeGraphPacketLossLabelShort = "PL%";
        public const string TraceGraphRoundTrip = "Round Trip";
    }

    public static class Text
    {
        public const string ConfigureSentinel_Failed_AutoConfig_Title = "Configure sentinel failed";
    }
}
