/*
 * Returns the object as a BookmarkConverter, or null when it is any other type.
 */
namespace IxdaRex;

internal sealed class NetworkScopeSymbolDictionary
{
	internal static BookmarkConverter PublishGroup(object colorInstance)
	{
		return colorInstance as BookmarkConverter;
	}
}
