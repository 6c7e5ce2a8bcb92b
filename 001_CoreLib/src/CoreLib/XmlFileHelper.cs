/*
 * Casts an object directly to AspectService; an object of an incompatible type throws
 * InvalidCastException rather than yielding null.
 */
using System.Data.Common;
using System.Numerics;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class XmlFileHelper
    {
        internal static AspectService PublishGroup(object colorInstance)
        {
            return (AspectService)colorInstance;
        }
    }
}
