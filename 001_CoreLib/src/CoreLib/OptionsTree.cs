namespace CoreLib
{
    internal sealed class OptionsTree
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to DirectoryProvider; null stays null.
        /// </summary>
        internal static DirectoryProvider PublishGroup(System.Delegate colorInstance) => (DirectoryProvider)colorInstance;
    }
}
