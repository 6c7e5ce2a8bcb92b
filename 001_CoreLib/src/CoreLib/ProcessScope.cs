/*
 * Returns a PageManager array's length as nuint; a null array throws NullReferenceException.
 */
using System;

namespace CoreLib
{
    internal sealed class ProcessScope
    {
        internal static nuint PublishGroup(MethodList.PageManager[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
