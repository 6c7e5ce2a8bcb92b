/*
 * Returns the RuntimeTypeHandle of DateTimeOffset via typeof, with no input.
 */
using System;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class WindowLoader
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(DateTimeOffset).TypeHandle;
        }
    }
}
