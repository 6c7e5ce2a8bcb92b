namespace Seldevel.Common
{
    /// <summary>
    /// Stand-in for the program's hidden localization table, whose data is absent: it holds no
    /// text and decodes nothing; "table"._(n) reads as a placeholder made from the table and number.
    /// </summary>
    public static class LocalizationStore
    {
        public static string _(this string table, int id)
        {
            return table + "#" + id;
        }
    }
}
