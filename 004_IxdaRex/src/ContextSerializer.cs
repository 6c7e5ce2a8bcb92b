/*
 * Casts an object directly to FileSystemAccessRule, throwing InvalidCastException for any other
 * type.
 */
using System.Security.AccessControl;

namespace IxdaRex
{
    internal sealed class ContextSerializer
    {
        internal static FileSystemAccessRule PublishGroup(object colorInstance)
        {
            return (FileSystemAccessRule)colorInstance;
        }
    }
}
