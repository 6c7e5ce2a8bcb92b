namespace CoreLib
{
    internal sealed class OptionsCollection
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to TreeNodeType; null stays null.
        /// </summary>
        internal static TreeNodeType PublishGroup(System.Delegate colorInstance) => (TreeNodeType)colorInstance;
    }
}
