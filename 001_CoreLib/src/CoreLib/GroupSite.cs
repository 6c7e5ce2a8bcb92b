namespace CoreLib
{
    internal sealed class GroupSite
    {
        /// <summary>
        /// True when the first version is older than the second.
        /// </summary>
        internal static bool PublishGroup(decimal colorInstance, decimal nextAddress)
        {
            return colorInstance < nextAddress;
        }
    }
}
