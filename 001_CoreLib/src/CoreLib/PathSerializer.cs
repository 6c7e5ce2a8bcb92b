using System;

namespace CoreLib
{
    internal sealed class PathSerializer
    {
        /// <summary>
        /// Handle for System.Linq.Enumerable; the script engine uses it only to reach the LINQ assembly.
        /// </summary>
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Linq.Enumerable).TypeHandle;
        }
    }
}
