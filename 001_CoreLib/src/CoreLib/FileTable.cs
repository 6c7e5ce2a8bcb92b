namespace CoreLib
{
    internal sealed class FileTable
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to ClientList; null stays null.
        /// </summary>
        internal static ClientList PublishGroup(System.Delegate colorInstance) => (ClientList)colorInstance;
    }
}
