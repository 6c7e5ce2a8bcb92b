/*
 * Clears the caller's nullable RegistryValueKind, so its HasValue becomes false.
 */
using Microsoft.Win32;


namespace IxdaRex;

internal sealed class PluginSite
{
	internal static void PublishGroup(ref RegistryValueKind? colorInstance)
	{
		colorInstance = default;
	}
}
