namespace CoreLib
{
    /// <summary>
    /// The alert actions' lookups. Lookup(int) stands in for their hidden string table, whose data
    /// is absent: it holds no text and decodes nothing; each entry reads as a placeholder made
    /// from its number alone.
    /// </summary>
    public static partial class RootContext
    {
        public static string Lookup(int id)
        {
            return "RootContext#" + id;
        }
    }
}
