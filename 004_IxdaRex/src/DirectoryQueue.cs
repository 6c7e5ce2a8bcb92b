/*
 * Returns the runtime type handle of PathAttribute, fixed by typeof.
 */
using System;

namespace IxdaRex
{
    internal sealed class DirectoryQueue
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(PathAttribute).TypeHandle;
        }
    }
}
