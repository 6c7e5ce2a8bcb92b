namespace IxdaRex
{
    /// <summary>
    /// What the sentinel window is opened for: adding a sentinel, configuring one the hub knows,
    /// or showing an automatic configuration link.
    /// </summary>
    public enum StubLoader
    {
        colorInstance,
        nextAddress,
        rootNode
    }
}
