namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers that the application has been set to idle mode,
    /// meaning that no paths trace to new entities (traces are paused).
    /// </summary>
    public delegate void NodeToken();
}
