/*
 * Casts an object directly to ClientScope; unlike StoreOptions, which uses as, a mismatch throws
 * InvalidCastException.
 */
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StubProvider
    {
        internal static ClientScope PublishGroup(Object colorInstance)
        {
            return (ClientScope)colorInstance;
        }
    }
}
