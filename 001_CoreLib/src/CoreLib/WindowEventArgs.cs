namespace CoreLib
{
    /// <summary>
    /// Reads the master list of session files: database ID, file name, folder, start and end
    /// (Unix milliseconds) and session ID, in that column order.
    /// </summary>
    internal class WindowEventArgs : FormQueue
    {
        protected override string PublishGroup =>
            "SELECT SessionDbID, FileName, Folder, StartTicks, EndTicks, SessionID FROM SessionFiles";

        protected override void NavigateControl()
        {
        }
    }
}
