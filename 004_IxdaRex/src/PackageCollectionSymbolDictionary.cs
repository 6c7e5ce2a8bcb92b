/*
 * Casts the object to Action<RangeControlHtmlElement, float>; an incompatible object throws
 * InvalidCastException, while null passes through unchanged.
 */
using System;
using Seldevel.ScriptedDOMPage;


namespace IxdaRex;

internal sealed class PackageCollectionSymbolDictionary
{
	internal static Action<RangeControlHtmlElement, float> PublishGroup(object colorInstance)
	{
		return (Action<RangeControlHtmlElement, float>)colorInstance;
	}
}
