/*
 * Casts the object to SecurityIdentifier; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Security.Principal;


namespace IxdaRex;

internal sealed class MenuItemList
{
	internal static SecurityIdentifier PublishGroup(object colorInstance)
	{
		return (SecurityIdentifier)colorInstance;
	}
}
