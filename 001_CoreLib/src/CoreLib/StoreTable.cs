/*
 * Casts an object directly to DatabaseInvoker; unlike an as conversion, an incompatible object
 * throws InvalidCastException here.
 */
using Seldevel.Persistence;

using System.Data.Common;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StoreTable
    {
        internal static DatabaseInvoker PublishGroup(object colorInstance)
        {
            return (DatabaseInvoker)colorInstance;
        }
    }
}
