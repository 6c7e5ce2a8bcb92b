using System;

namespace CoreLib
{
    internal sealed class MethodEditor
    {
        /// <summary>
        /// True when both dates have the same ticks; Kind is ignored.
        /// </summary>
        internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress) => colorInstance == nextAddress;
    }
}
