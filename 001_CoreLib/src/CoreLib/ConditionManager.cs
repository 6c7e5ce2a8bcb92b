namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers (representing different "presenters)
    /// that the current trace is ending (user clicks stop button).
    /// </summary>
    public delegate void ConditionManager();
}
