/*
 * Returns the RuntimeTypeHandle of the closed generic IDictionary<string, object>, obtained
 * through typeof.
 */
using System;
using System.Collections.Generic;


namespace IxdaRex;


internal sealed class PathQueue
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(IDictionary<string, object>).TypeHandle;
	}
}
