using Seldevel.Model;

namespace CoreLib
{
    internal sealed class MenuTree
    {
        /// <summary>
        /// Direct cast to MethodSettings; another bucket type throws InvalidCastException.
        /// </summary>
        internal static MethodSettings PublishGroup(IDataPointBucket colorInstance) => (MethodSettings)colorInstance;
    }
}
