namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify interested subscribers that the sample editor UI should be shown.
    /// </summary>
    /// <param name="sender">The object originating the event.</param>
    public delegate void DatabaseInvoker(object sender);
}
