namespace IxdaRex
{
    /// <summary>
    /// The names the legacy-settings migration reads and writes, and its messages: the plainest form,
    /// each entry's text is its own name.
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
        internal const string xAdvancedSection = nameof(xAdvancedSection);
        internal const string xEMailSettings = nameof(xEMailSettings);
        internal const string xEMailSmtpHostName = nameof(xEMailSmtpHostName);
        internal const string xEventEMailBody = nameof(xEventEMailBody);
        internal const string xEventEMailSubject = nameof(xEventEMailSubject);
        internal const string xEventKey = nameof(xEventKey);
        internal const string xEventLatencyValue = nameof(xEventLatencyValue);
        internal const string xEventLogFileMask = nameof(xEventLogFileMask);
        internal const string xEventRestBody = nameof(xEventRestBody);
        internal const string xEventType = nameof(xEventType);
        internal const string xGraphSettings = nameof(xGraphSettings);
        internal const string xHTTPHomePage = nameof(xHTTPHomePage);
        internal const string xHTTPServerMapping = nameof(xHTTPServerMapping);
        internal const string xHTTPServerSettings = nameof(xHTTPServerSettings);
        internal const string xHistoryEntries = nameof(xHistoryEntries);
        internal const string xHistoryEntryCount = nameof(xHistoryEntryCount);
        internal const string xHistoryHost = nameof(xHistoryHost);
        internal const string xHistorySection = nameof(xHistorySection);
        internal const string xInternetSettings = nameof(xInternetSettings);
        internal const string xMagPingDocking = nameof(xMagPingDocking);
        internal const string xMaskAssociations = nameof(xMaskAssociations);
        internal const string xPingLogHost = nameof(xPingLogHost);
        internal const string xPingLogMode = nameof(xPingLogMode);
        internal const string xPingLogModeNeedsMigration = nameof(xPingLogModeNeedsMigration);
        internal const string xPingLogModePageHeapNeedsMigration = nameof(xPingLogModePageHeapNeedsMigration);
        internal const string xPingLogPacketSize = nameof(xPingLogPacketSize);
        internal const string xPingLogSettings = nameof(xPingLogSettings);
        internal const string xPingLogStartingHop = nameof(xPingLogStartingHop);
        internal const string xPingLogStartingHopNeedsMigration = nameof(xPingLogStartingHopNeedsMigration);
        internal const string xPositionSettings = nameof(xPositionSettings);
        internal const string xSamplesSection = nameof(xSamplesSection);
        internal const string xScriptEvents = nameof(xScriptEvents);
        internal const string xScriptSettings = nameof(xScriptSettings);
        internal const string xScriptType = nameof(xScriptType);
        internal const string xScriptsDisabled = nameof(xScriptsDisabled);
        internal const string xScriptsEnabled = nameof(xScriptsEnabled);
        internal const string xScriptsSection = nameof(xScriptsSection);
        internal const string xSectionSettings = nameof(xSectionSettings);
        internal const string xSummarySettings = nameof(xSummarySettings);
        internal const string xTimeGraphSettings = nameof(xTimeGraphSettings);
        internal const string xTimeGraphSettingsDeprecated = nameof(xTimeGraphSettingsDeprecated);
    }
}
