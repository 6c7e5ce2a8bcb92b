/*
 * Returns the RuntimeTypeHandle of MenuItemManager, which typeof fixes at compile time.
 */
using System;


namespace IxdaRex;

internal sealed class IconSiteSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(MenuItemManager).TypeHandle;
	}
}
