
/*
 * Casts an object to EventHandler<ushort>; null yields null, incompatible objects throw
 * InvalidCastException.
 */
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class StubContext
    {
        internal static EventHandler<ushort> PublishGroup(object colorInstance)
        {
            return (EventHandler<ushort>)colorInstance;
        }
    }
}
