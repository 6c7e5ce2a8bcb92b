/*
 * Returns the ResourceSettings array's length widened to nuint; a null array throws
 * NullReferenceException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PaneStackSymbolDictionary
{
	internal static nuint PublishGroup(ResourceSettings[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
