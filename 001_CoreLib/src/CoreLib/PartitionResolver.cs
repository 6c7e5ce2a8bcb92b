namespace CoreLib
{
    internal sealed class PartitionResolver
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to LineEventArgs; null stays null.
        /// </summary>
        internal static LineEventArgs PublishGroup(System.Delegate colorInstance) => (LineEventArgs)colorInstance;
    }
}
