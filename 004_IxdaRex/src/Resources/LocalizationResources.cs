namespace LocalizationResources
{
    /// <summary>
    /// The program's localized texts: the plainest form, each entry's text is its own name.
    /// </summary>
    internal static class Strings
    {
        internal static string CloudConnectSyncDialogMessage => nameof(CloudConnectSyncDialogMessage);
        internal static string InvalidTraceTarget => nameof(InvalidTraceTarget);
        internal static string InvalidTraceTargetTip => nameof(InvalidTraceTargetTip);
        internal static string TimeGraphHistoryAnalysisNag => nameof(TimeGraphHistoryAnalysisNag);
        internal static string TimeGraphHopLabel => nameof(TimeGraphHopLabel);
    }

    internal static class Text
    {
        internal static string ConfigureSentinel_Failed_AutoConfig_Title => nameof(ConfigureSentinel_Failed_AutoConfig_Title);
    }
}

namespace IxdaRex.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The open dialog's filter for saved traces.
        /// </summary>
        internal static string UI_TRACESET_FILTER => "*.pp2|*.pp2";
    }
}
