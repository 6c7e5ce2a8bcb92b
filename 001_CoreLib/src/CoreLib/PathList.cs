namespace CoreLib
{
    internal sealed class PathList
    {
        /// <summary>
        /// Direct cast to ConfigEditor; a mismatched type throws InvalidCastException, and null returns null.
        /// </summary>
        internal static ConfigEditor PublishGroup(object colorInstance) => (ConfigEditor)colorInstance;
    }
}
