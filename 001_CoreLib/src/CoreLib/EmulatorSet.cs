/*
 * Gives the length of an ISessionSnapshot array as nuint, so three snapshots yield 3; a null array
 * throws NullReferenceException.
 */
using ScreenResources;
using System;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class EmulatorSet
    {
        internal static nuint PublishGroup(ISessionSnapshot[] colorInstance)
        {
            return (UIntPtr)colorInstance.Length;
        }
    }
}
