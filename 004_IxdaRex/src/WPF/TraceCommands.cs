namespace IxdaRex.WPF
{
    /// <summary>
    /// A type of the program that only a type-handle helper names; it holds nothing.
    /// </summary>
    public static class TraceCommands
    {
    }
}

namespace IxdaRex.WPF
{
    /// <summary>
    /// A type of the program that only a type-handle helper names; it holds nothing.
    /// </summary>
    public static class SettingsCommands
    {
    }
}
