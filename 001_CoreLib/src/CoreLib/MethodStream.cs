using System;

namespace CoreLib
{
    internal sealed class MethodStream
    {
        /// <summary>
        /// Handle for IconHelper; the script engine uses it only to reach the script host's own assembly.
        /// </summary>
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(IconHelper).TypeHandle;
        }
    }
}
