/*
 * Casts an object directly to PackageHelper, throwing InvalidCastException on mismatch.
 */
using Microsoft.Data.Sqlite;

using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ToolboxTable
    {
        internal static PackageHelper PublishGroup(object colorInstance)
        {
            return (PackageHelper)colorInstance;
        }
    }
}
