/*
 * Returns the RuntimeTypeHandle of the open generic definition Nullable<>, not of any closed
 * Nullable type.
 */
using System;


namespace IxdaRex;

internal sealed class QueueServiceSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(Nullable<>).TypeHandle;
	}
}
