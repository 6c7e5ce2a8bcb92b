/*
 * Compares two constructors with ConstructorInfo's != operator, so two null references count as
 * equal.
 */
using System.Reflection;


namespace IxdaRex;

internal sealed class IconOptions
{
	internal static bool PublishGroup(ConstructorInfo colorInstance, ConstructorInfo nextAddress)
	{
		return colorInstance != nextAddress;
	}
}
