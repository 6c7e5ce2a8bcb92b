using System;

namespace CoreLib
{
    internal sealed class PluginInfo
    {
        /// <summary>
        /// True when the first span is shorter or equal.
        /// </summary>
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) => colorInstance <= nextAddress;
    }
}
