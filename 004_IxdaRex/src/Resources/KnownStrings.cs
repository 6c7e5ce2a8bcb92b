namespace IxdaRex
{
    /// <summary>
    /// The names the legacy-settings migration reads and writes, and its messages: the plainest form,
    /// each entry's text is its own name; the section names it matches lowered are lowercase.
    /// </summary>
    internal static class KnownStrings
    {
        internal const string AlertEventFormat = nameof(AlertEventFormat);
        internal const string AlertEventNotMigratedFormat = nameof(AlertEventNotMigratedFormat);
        internal const string AlertEventPropertyNotMigrated = nameof(AlertEventPropertyNotMigrated);
        internal const string AlertEventUnsupportedFormat = nameof(AlertEventUnsupportedFormat);
        internal const string AlertsFileName = nameof(AlertsFileName);
        internal const string AppDataFolderName = nameof(AppDataFolderName);
        internal const string BlackBoxPageHeapTipsUrl = nameof(BlackBoxPageHeapTipsUrl);
        internal const string CheckTroubleshootingTips = nameof(CheckTroubleshootingTips);
        internal const string ConfigFileName = nameof(ConfigFileName);
        internal const string DefaultScriptConfigurationInclusion = nameof(DefaultScriptConfigurationInclusion);
        internal const string DockingLayout = nameof(DockingLayout);
        internal const string GenericReadFail = nameof(GenericReadFail);
        internal const string IssuesUrl = nameof(IssuesUrl);
        internal const string LogToFileMigrationNotice = nameof(LogToFileMigrationNotice);
        internal const string LogToFileMigrationUrl = nameof(LogToFileMigrationUrl);
        internal const string ScriptFileExtensionFilter = nameof(ScriptFileExtensionFilter);
        internal const string ScriptListSeparator = nameof(ScriptListSeparator);
        internal const string ScriptsDirName = nameof(ScriptsDirName);
        internal const string UnknownEventTypeValue = nameof(UnknownEventTypeValue);
        internal const string UnreadableDockingLayout = nameof(UnreadableDockingLayout);
        internal const string UnsupportedVariableFormat = nameof(UnsupportedVariableFormat);
        internal const string VariablesHelpUrl = nameof(VariablesHelpUrl);
        internal const string xAdvancedSection = "xadvancedsection";
        internal const string xEMailSettings = "xemailsettings";
        internal const string xEMailSmtpHostName = nameof(xEMailSmtpHostName);
        internal const string xEventEMailBody = nameof(xEventEMailBody);
        internal const string xEventEMailSubject = nameof(xEventEMailSubject);
        internal const string xEventKey = nameof(xEventKey);
        internal const string xEventLatencyValue = nameof(xEventLatencyValue);
        internal const string xEventLogFileMask = nameof(xEventLogFileMask);
        internal const string xEventRestBody = nameof(xEventRestBody);
        internal const string xEventType = nameof(xEventType);
        internal const string xGraphSettings = "xgraphsettings";
        internal const string xHTTPHomePage = nameof(xHTTPHomePage);
        internal const string xHTTPServerMapping = "xhttpservermapping";
        internal const string xHTTPServerSettings = "xhttpserversettings";
        internal const string xHistoryEntries = nameof(xHistoryEntries);
        internal const string xHistoryEntryCount = nameof(xHistoryEntryCount);
        internal const string xHistoryHost = nameof(xHistoryHost);
        internal const string xHistorySection = "xhistorysection";
        internal const string xInternetSettings = "xinternetsettings";
        internal const string xMagPingDocking = "xmagpingdocking";
        internal const string xMaskAssociations = "xmaskassociations";
        internal const string xPingLogHost = nameof(xPingLogHost);
        internal const string xPingLogMode = nameof(xPingLogMode);
        internal const string xPingLogModeNeedsMigration = nameof(xPingLogModeNeedsMigration);
        internal const string xPingLogModePageHeapNeedsMigration = nameof(xPingLogModePageHeapNeedsMigration);
        internal const string xPingLogPacketSize = nameof(xPingLogPacketSize);
        internal const string xPingLogSettings = nameof(xPingLogSettings);
        internal const string xPingLogStartingHop = nameof(xPingLogStartingHop);
        internal const string xPingLogStartingHopNeedsMigration = nameof(xPingLogStartingHopNeedsMigration);
        internal const string xPositionSettings = "xpositionsettings";
        internal const string xSamplesSection = "xsamplessection";
        internal const string xScriptEvents = "xscriptevents";
        internal const string xScriptSettings = "xscriptsettings";
        internal const string xScriptType = "xscripttype";
        internal const string xScriptsDisabled = nameof(xScriptsDisabled);
        internal const string xScriptsEnabled = nameof(xScriptsEnabled);
        internal const string xScriptsSection = "xscriptssection";
        internal const string xSectionSettings = "xsectionsettings";
        internal const string xSummarySettings = "xsummarysettings";
        internal const string xTimeGraphSettings = "xtimegraphsettings";
        internal const string xTimeGraphSettingsDeprecated = nameof(xTimeGraphSettingsDeprecated);
    }
}
