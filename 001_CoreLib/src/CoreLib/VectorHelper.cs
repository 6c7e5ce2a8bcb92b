/*
 * Returns the RuntimeTypeHandle of TimeSpanParser via typeof, taking no input.
 */
using System;

using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class VectorHelper
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(TimeSpanParser).TypeHandle;
        }
    }
}
