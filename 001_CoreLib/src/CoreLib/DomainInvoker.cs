namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify event handlers that an exception has occurred.
    /// </summary>
    /// <param name="e">The exception raised.</param>
    public delegate void DomainInvoker(System.Exception e);
}
