/*
 * Casts an object directly to DatabaseToken, throwing InvalidCastException when the object is of
 * another type.
 */
using SQLitePCL;

using System.Data.Common;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class ProjectEventArgs
    {
        internal static DatabaseToken PublishGroup(object colorInstance)
        {
            return (DatabaseToken)colorInstance;
        }
    }
}
