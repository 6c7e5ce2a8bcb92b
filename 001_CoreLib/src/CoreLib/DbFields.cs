namespace CoreLib
{
    /// <summary>
    /// Column names the aggregation statements share.
    /// </summary>
    internal static class DbFields
    {
        internal const string SessionDBID = "SessionDBID";
    }
}
