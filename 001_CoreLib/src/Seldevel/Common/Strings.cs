namespace Seldevel.Common
{
    public static class Strings
    {
        /// <summary>
        /// The form of the TimeSpan and DateTime defaults written in Setting attributes, e.g.
        /// "0:00:10:00.0" (the standard general short form).
        /// </summary>
        public const string ConfigDateTimeFormat = "g";
    }
}
