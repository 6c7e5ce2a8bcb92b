/*
 * Returns the length of a string-to-object pair array as nuint; a null array throws.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class QueueConverter
    {
        internal static nuint PublishGroup(KeyValuePair<string, object>[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
