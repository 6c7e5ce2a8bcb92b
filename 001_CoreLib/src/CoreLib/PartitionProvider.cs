namespace CoreLib
{
    internal sealed class PartitionProvider
    {
        /// <summary>
        /// The array's length; a null array throws NullReferenceException.
        /// </summary>
        internal static int PublishGroup(string[] colorInstance) => colorInstance.Length;
    }
}
