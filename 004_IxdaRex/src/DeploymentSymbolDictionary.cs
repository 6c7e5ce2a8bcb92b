/*
 * Casts an object directly to FileConverter, throwing InvalidCastException for other types.
 */
namespace IxdaRex
{
    internal sealed class DeploymentSymbolDictionary
    {
        internal static CoreLib.FileConverter PublishGroup(object colorInstance)
        {
            return (CoreLib.FileConverter)colorInstance;
        }
    }
}
