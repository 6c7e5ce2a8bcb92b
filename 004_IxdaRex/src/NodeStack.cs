namespace IxdaRex
{
    /// <summary>
    /// A type of the program that only a cast helper names; it holds nothing.
    /// </summary>
    internal sealed class NodeStack
    {
    }
}
