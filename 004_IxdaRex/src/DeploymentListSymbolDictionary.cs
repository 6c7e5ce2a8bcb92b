/*
 * Returns a PropertyInfo array's length as nuint; a null array throws NullReferenceException.
 */
using System.Reflection;

namespace IxdaRex
{
    internal sealed class DeploymentListSymbolDictionary
    {
        internal static nuint PublishGroup(PropertyInfo[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
