namespace IxdaRex
{
    /// <summary>
    /// Stand-in for the program's hidden string table of environment names, whose data is absent:
    /// it holds no text and decodes nothing; each entry reads as a placeholder made from its
    /// numbers alone.
    /// </summary>
    internal static class EnvironmentSettings
    {
        internal static string PublishGroup(int table, int id)
        {
            return "EnvironmentSettings#" + table + "." + id;
        }
    }
}
