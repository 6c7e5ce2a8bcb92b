namespace IxdaRex
{
    /// <summary>
    /// A type of the program that only a type-handle helper names; it holds nothing.
    /// </summary>
    internal static class FileScope
    {
    }
}
