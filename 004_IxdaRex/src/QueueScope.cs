/*
 * Returns the byte array's length widened to nuint; a null array throws NullReferenceException.
 */
using System;


namespace IxdaRex;

internal sealed class QueueScope
{
	internal static nuint PublishGroup(byte[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
