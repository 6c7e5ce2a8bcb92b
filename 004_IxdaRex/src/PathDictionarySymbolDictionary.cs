/*
 * Returns the object as a DriveSerializer, or null when it is any other type.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class PathDictionarySymbolDictionary
{
	internal static DriveSerializer PublishGroup(object colorInstance)
	{
		return colorInstance as DriveSerializer;
	}
}
