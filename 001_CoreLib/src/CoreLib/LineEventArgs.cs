namespace CoreLib
{
    /// <summary>
    /// A delegate used to notify event handlers that a log line of type <see cref="LogLineType.Comment"/> has been raised.
    /// </summary>
    /// <param name="message">The message of the log line raised.</param>
    public delegate void LineEventArgs(string message);
}
