namespace CoreLib
{
    internal sealed class PackageEventArgs
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to ToolboxInfo; null stays null.
        /// </summary>
        internal static ToolboxInfo PublishGroup(System.Delegate colorInstance) => (ToolboxInfo)colorInstance;
    }
}
