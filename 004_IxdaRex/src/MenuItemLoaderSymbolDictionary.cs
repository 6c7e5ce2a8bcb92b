/*
 * Allocates colorInstance default GroupType elements; a negative length throws OverflowException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class MenuItemLoaderSymbolDictionary
{
	internal static GroupType[] PublishGroup(int colorInstance)
	{
		return new GroupType[colorInstance];
	}
}
