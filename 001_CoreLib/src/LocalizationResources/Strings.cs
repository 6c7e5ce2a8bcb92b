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
        public const string DataDirectoryChangedMessage = "The data folder has changed. Restart now?";
        public const string DataDirectoryChangedTitle = "Data folder changed";
        public const string DaysFromNow = " days from now.";
        public const string ExpirationDateFormat = "d";
        public const string ExpirationWarningMessageA = "Maintenance ends in ";
        public const string ExpirationWarningMessageB = " days, on ";
        public const string ExpirationWarningMessageExpired = "Maintenance ended on ";
        public const string ExportAsTextDialogInFocus = "Focus: {0}";
        public const string FocusKeysDisposed = "The licence stops on ";
        public const string LicenseActivationFailedDefaultMessage = "Licence activation failed ({0}).{1}{2}";
        public const string LicenseActivationFailedMidSentence = " does not hold ";
        public const string LicenseActivationFailedStartMessage = "Licence activation failed: ";
        public const string LicenseInvalid = "The licence is not valid.";
        public const string MaintenanceReminderTitle = "Maintenance";
        public const string ManualTraceFinalHopComment = "Manual trace to the final hop";
        public const string ManualTraceFullRouteComment = "Manual trace of the full route";
        public const string ProductMenuText = "Network route monitor";
        public const string SubscriptionExpiredInfoMessage = "The subscription has expired.";
        public const string SubscriptionExpiredInfoMessageTitle = "Subscription expired";
        public const string SubscriptionInGraceInfoMessage = "The subscription is past its term.";
        public const string SubscriptionInGraceInfoMessageTitle = "Subscription renewal";
        public const string SupportTicketDiagnosticsQuery = "What were you doing when the problem appeared?";
    }

    public static class Text
    {
        public const string ConfigureSentinel_Failed_AutoConfig_Title = "Configure sentinel failed";
    }
}
