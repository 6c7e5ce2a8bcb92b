namespace CoreLib
{
    internal sealed class NodeSerializer
    {
        /// <summary>
        /// The value's text, or null for a null value.
        /// </summary>
        internal static string PublishGroup(object colorInstance) => colorInstance?.ToString();
    }
}
