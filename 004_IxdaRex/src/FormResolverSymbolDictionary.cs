/*
 * Casts an object to PackageSerializer with as, giving null on a mismatch.
 */
namespace IxdaRex
{
    internal sealed class FormResolverSymbolDictionary
    {
        internal static PackageSerializer PublishGroup(object colorInstance)
        {
            return colorInstance as PackageSerializer;
        }
    }
}
