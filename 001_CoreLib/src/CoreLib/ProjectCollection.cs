/*
 * Casts an object straight to CommandSettings; unlike an as conversion, a mismatched object throws
 * InvalidCastException instead of returning null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ProjectCollection
    {
        internal static CommandSettings PublishGroup(object colorInstance)
        {
            return (CommandSettings)colorInstance;
        }
    }
}
