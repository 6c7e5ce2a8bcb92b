/*
 * Returns the object as an ExpandoObject, or null for any other type.
 */
using System.Dynamic;


namespace IxdaRex;

internal sealed class LineDictionary
{
	internal static ExpandoObject PublishGroup(object colorInstance)
	{
		return colorInstance as ExpandoObject;
	}
}
