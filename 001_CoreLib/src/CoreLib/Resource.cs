/*
 * Casts an object directly to AspectContext; an object of an incompatible type throws
 * InvalidCastException.
 */
using System.Security.Cryptography;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class Resource
    {
        internal static AspectContext PublishGroup(object colorInstance)
        {
            return (AspectContext)colorInstance;
        }
    }
}
