namespace CoreLib
{
    internal sealed class PartitionEventArgs
    {
        /// <summary>
        /// A new array of the given length.
        /// </summary>
        internal static ProcessEditor[] PublishGroup(int colorInstance) => new ProcessEditor[colorInstance];
    }
}
