/*
 * Adds the span to the date, keeping its Kind; results outside DateTime's range throw
 * ArgumentOutOfRangeException.
 */
using System;


namespace IxdaRex;

internal sealed class QueueSerializerSymbolDictionary
{
	internal static DateTime PublishGroup(DateTime colorInstance, TimeSpan nextAddress)
	{
		return colorInstance + nextAddress;
	}
}
