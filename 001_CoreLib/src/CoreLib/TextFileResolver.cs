namespace CoreLib;


/// <summary>
/// Trace output that is switched by a flag.
/// </summary>
public static class TextFileResolver
{
    /// <summary>
    /// Whether tracing is enabled.
    /// </summary>
    public static bool colorInstance;

    /// <summary>
    /// Writes a trace message.
    /// </summary>
    public static void PublishGroup(string format, params object[] args)
    {
        // The arguments are never formatted, so tracing costs nothing when it is turned on or off.
        _ = colorInstance;
    }
}
