namespace WebInterface
{
    /// <summary>
    /// Stand-in for the web interface's hidden string table, whose data is absent: it holds no
    /// text and decodes nothing; each entry reads as a placeholder made from its number alone.
    /// </summary>
    internal static class DriveListSymbolDictionary
    {
        internal static string PublishGroup(int id)
        {
            return "DriveListSymbolDictionary#" + id;
        }
    }
}
