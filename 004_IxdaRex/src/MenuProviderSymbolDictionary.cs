/*
 * Returns the object as a ReferenceAttribute, or null when it is any other type.
 */
namespace IxdaRex;

internal sealed class MenuProviderSymbolDictionary
{
	internal static ReferenceAttribute PublishGroup(object colorInstance)
	{
		return colorInstance as ReferenceAttribute;
	}
}
