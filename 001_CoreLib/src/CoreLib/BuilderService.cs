namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate to be provided when attempting to get an <see cref="HtmlSerializer"/> instance.
    /// </summary>
    /// <param name="scriptSrcUrl">A URL to an external JS file to be injected into the resolved HTML header if not prohibited.</param>
    public delegate string BuilderService(string scriptSrcUrl);
}
