namespace IxdaRex
{
    /// <summary>
    /// The syntax a script editor highlights: none yet, the program's own language definition
    /// (custom.langx beside the program), or JavaScript.
    /// </summary>
    public enum SelectionEditor
    {
        colorInstance,
        nextAddress,
        rootNode
    }
}
