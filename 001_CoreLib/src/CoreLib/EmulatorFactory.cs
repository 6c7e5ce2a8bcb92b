/*
 * Gives the array's element count as nuint; a null array throws NullReferenceException.
 */
using System;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class EmulatorFactory
    {
        internal static nuint PublishGroup(IHost[] colorInstance)
        {
            return (UIntPtr)colorInstance.Length;
        }
    }
}
