/*
 * Joins the strings in array order; null elements add nothing, and a null array throws
 * ArgumentNullException.
 */
using System;


namespace IxdaRex;

internal sealed class MemoryOptions
{
	internal static string PublishGroup(string[] colorInstance)
	{
		return String.Concat(colorInstance);
	}
}
