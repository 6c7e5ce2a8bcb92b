namespace WebInterface
{
    internal sealed class ConditionStreamSymbolDictionary
    {
        /// <summary>
        /// The summary's unique ID as it stands in the page's summary IDs, after the summary prefix.
        /// </summary>
        internal static string QuoteDrive(string value)
        {
            return value;
        }
    }
}
