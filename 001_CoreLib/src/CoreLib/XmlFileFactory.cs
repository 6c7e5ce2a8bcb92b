/*
 * Casts an object directly to DiskInfo, so an object of an incompatible type throws
 * InvalidCastException.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class XmlFileFactory
    {
        internal static DiskInfo PublishGroup(object colorInstance)
        {
            return (DiskInfo)colorInstance;
        }
    }
}
