/*
 * Returns the ReferenceInfo array's length widened to nuint; a null array throws
 * NullReferenceException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PackageLoaderSymbolDictionary
{
	internal static nuint PublishGroup(ReferenceInfo[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
