namespace CoreLib
{
    internal sealed class LineProvider
    {
        /// <summary>
        /// Joins the parts with no separator; null parts count as empty.
        /// </summary>
        internal static string PublishGroup(string[] colorInstance) => string.Concat(colorInstance);
    }
}
