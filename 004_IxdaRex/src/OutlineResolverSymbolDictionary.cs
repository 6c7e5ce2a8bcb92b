/*
 * Casts the object to BitmapStack; an object of any other type throws InvalidCastException.
 */
namespace IxdaRex;

internal sealed class OutlineResolverSymbolDictionary
{
	internal static BitmapStack PublishGroup(object colorInstance)
	{
		return (BitmapStack)colorInstance;
	}
}
