/*
 * Casts the object to Action<HopRow>; an incompatible object throws InvalidCastException, and null
 * passes through.
 */
using System;
using IxdaRex.WPF;


namespace IxdaRex;

internal sealed class PaneEditorSymbolDictionary
{
	internal static Action<HopRow> PublishGroup(object colorInstance)
	{
		return (Action<HopRow>)colorInstance;
	}
}
