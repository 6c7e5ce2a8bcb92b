namespace IxdaRex
{
    /// <summary>
    /// The script editor's language service that marks a language as the program's own; it holds
    /// nothing.
    /// </summary>
    public class ServerHelper
    {
    }
}
