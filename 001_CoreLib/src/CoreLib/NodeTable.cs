namespace CoreLib
{
    internal sealed class NodeTable
    {
        /// <summary>
        /// Direct cast to BitmapTable; a mismatched type throws InvalidCastException.
        /// </summary>
        internal static BitmapTable PublishGroup(object colorInstance) => (BitmapTable)colorInstance;
    }
}
