namespace CoreLib
{
    internal sealed class PathCollection
    {
        /// <summary>
        /// Ordinal value equality of the strings; two nulls count as equal.
        /// </summary>
        internal static bool PublishGroup(string colorInstance, string nextAddress) => colorInstance == nextAddress;
    }
}
