using Seldevel.Model;

namespace CoreLib
{
    internal sealed class Server
    {
        /// <summary>
        /// Direct cast to IconManager; a wrong type throws, and null returns null.
        /// </summary>
        internal static IconManager PublishGroup(object colorInstance)
        {
            return (IconManager)colorInstance;
        }
    }
}
