/*
 * Returns the RegistryView array's length widened to nuint; a null array throws
 * NullReferenceException.
 */
using Microsoft.Win32;


namespace IxdaRex;

internal sealed class RegistryProvider
{
	internal static nuint PublishGroup(RegistryView[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
