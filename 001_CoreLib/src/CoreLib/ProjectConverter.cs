/*
 * Returns the RuntimeTypeHandle of VectorFactory, taken from typeof, with no input.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ProjectConverter
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(VectorFactory).TypeHandle;
        }
    }
}
