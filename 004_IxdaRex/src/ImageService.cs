/*
 * Returns the object as a string, or null for null or non-string values.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class ImageService
{
	internal static string PublishGroup(object colorInstance)
	{
		return colorInstance as string;
	}
}
