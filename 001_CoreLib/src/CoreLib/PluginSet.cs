/*
 * Casts an object to an Action<ToolboxDesigner> delegate; an incompatible object throws
 * InvalidCastException.
 */
using System;

namespace CoreLib
{
    internal sealed class PluginSet
    {
        internal static Action<ToolboxDesigner> PublishGroup(object colorInstance)
        {
            return (Action<ToolboxDesigner>)colorInstance;
        }
    }
}
