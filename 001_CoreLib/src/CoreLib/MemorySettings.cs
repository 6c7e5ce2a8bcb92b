namespace CoreLib
{
    internal sealed class MemorySettings
    {
        /// <summary>
        /// A new array of the given length.
        /// </summary>
        internal static int[] PublishGroup(int colorInstance) => new int[colorInstance];
    }
}
