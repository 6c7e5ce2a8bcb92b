using Seldevel.Share;

namespace CoreLib
{
    internal sealed class IconFactory
    {
        /// <summary>
        /// Returns null instead of throwing when the object is not a ShareEntry.
        /// </summary>
        internal static ShareEntry PublishGroup(object colorInstance) => colorInstance as ShareEntry;
    }
}
