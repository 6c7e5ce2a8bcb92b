/*
 * Casts an object to an Action accepting ServerConfiguration; incompatible objects throw
 * InvalidCastException.
 */
using System;

namespace CoreLib
{
    internal sealed class ReferenceTree
    {
        internal static Action<Seldevel.Settings.ServerConfiguration> PublishGroup(object colorInstance)
        {
            return (Action<Seldevel.Settings.ServerConfiguration>)colorInstance;
        }
    }
}
