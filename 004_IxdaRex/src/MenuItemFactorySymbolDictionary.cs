/*
 * Returns the object as a ClientStream, or null when it is any other type.
 */
using System.Net.Security;


namespace IxdaRex;

internal sealed class MenuItemFactorySymbolDictionary
{
	internal static ClientStream PublishGroup(object colorInstance)
	{
		return colorInstance as ClientStream;
	}
}
