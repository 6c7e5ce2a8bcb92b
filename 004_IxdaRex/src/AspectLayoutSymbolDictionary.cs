using System;


namespace IxdaRex;

internal sealed class AspectLayoutSymbolDictionary
{
	/// <summary>
	/// Soft cast: anything but an aggregate yields null.
	/// </summary>
	internal static AggregateException PublishGroup(object colorInstance)
	{
		return colorInstance as AggregateException;
	}
}
