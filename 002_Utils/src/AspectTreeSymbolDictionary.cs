using System.Globalization;

namespace Utils
{
    public static class AspectTreeSymbolDictionary
    {
        static readonly string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// A byte count as size text in steps of 1024, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string PublishGroup(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (System.Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString(unit == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
