/*
 * Casts the object to Action<PackageSerializer>; an incompatible object throws
 * InvalidCastException, and null passes through.
 */
using System;


namespace IxdaRex;

internal sealed class LineServiceSymbolDictionary
{
	internal static Action<PackageSerializer> PublishGroup(object colorInstance)
	{
		return (Action<PackageSerializer>)colorInstance;
	}
}
