namespace CoreLib
{
    internal sealed class ImageEditor
    {
        /// <summary>
        /// True when the two filters are different objects (reference comparison).
        /// </summary>
        internal static bool PublishGroup(ServerProvider colorInstance, ServerProvider nextAddress) => colorInstance != nextAddress;
    }
}
