/*
 * Converts an object to ExpandoObject with as, so other dynamic objects and null yield null.
 */
using System.Dynamic;
using Seldevel.ScriptedDOMPage;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ToolbarResolver
    {
        internal static ExpandoObject PublishGroup(object colorInstance)
        {
            return colorInstance as ExpandoObject;
        }
    }
}
