/*
 * Casts the object to EventHandler<CancelEventArgs>; an incompatible object throws
 * InvalidCastException, while null passes through unchanged.
 */
using System;
using System.ComponentModel;


namespace IxdaRex;

internal sealed class ProcessContextSymbolDictionary
{
	internal static EventHandler<CancelEventArgs> PublishGroup(object colorInstance)
	{
		return (EventHandler<CancelEventArgs>)colorInstance;
	}
}
