namespace CoreLib
{
    /// <summary>
    /// Stand-in for the program's hidden string table, whose data is absent: it holds no text and
    /// decodes nothing; each entry reads as a placeholder made from its number alone.
    /// </summary>
    internal static class RemotableProxyCore
    {
        internal static string PublishGroup(int id)
        {
            return "RemotableProxyCore#" + id;
        }
    }
}
