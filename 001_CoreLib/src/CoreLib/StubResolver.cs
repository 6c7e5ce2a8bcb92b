
/*
 * Casts an object to an Action<ToolboxTree> delegate; null passes through and incompatible objects
 * throw InvalidCastException.
 */
using System;
using System.Collections.Concurrent;
using Seldevel.Controller;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StubResolver
    {
        internal static Action<ToolboxTree> PublishGroup(Object colorInstance)
        {
            return (Action<ToolboxTree>)colorInstance;
        }
    }
}
