namespace CoreLib
{
    internal sealed class GroupStream
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to PathSettings; null stays null.
        /// </summary>
        internal static PathSettings PublishGroup(System.Delegate colorInstance) => (PathSettings)colorInstance;
    }
}
