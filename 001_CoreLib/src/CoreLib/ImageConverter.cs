namespace CoreLib
{
    internal sealed class ImageConverter
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to StreamSerializer; null stays null.
        /// </summary>
        internal static StreamSerializer PublishGroup(System.Delegate colorInstance) => (StreamSerializer)colorInstance;
    }
}
