/*
 * Clears the caller's nullable DateTime, so its HasValue becomes false.
 */
using System;


namespace IxdaRex;

internal sealed class LineCollection
{
	internal static void PublishGroup(ref DateTime? colorInstance)
	{
		colorInstance = default;
	}
}
