namespace IxdaRex
{
    /// <summary>
    /// The host menu's texts: the plainest form, each entry's text is its own name.
    /// </summary>
    internal static class Tr
    {
        internal static class PalList
        {
            internal static string BackUpServerProcessing => nameof(BackUpServerProcessing);
            internal static string CopyHostName => nameof(CopyHostName);
            internal static string ListEntry => nameof(ListEntry);
            internal static string LookUpHostname => nameof(LookUpHostname);
            internal static string NotSelected => nameof(NotSelected);
            internal static string ResourceID => nameof(ResourceID);
            internal static string SearchForHost => nameof(SearchForHost);
            internal static string SearchForThisHosts => nameof(SearchForThisHosts);
            internal static string TheHostAddress => nameof(TheHostAddress);
            internal static string UserId => nameof(UserId);
            internal static string WithOutHostnameParentheses => nameof(WithOutHostnameParentheses);
        }
    }
}
