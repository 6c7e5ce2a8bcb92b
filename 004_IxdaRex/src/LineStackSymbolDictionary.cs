/*
 * Returns the object as a RangeControlHtmlElement, or null when it is any other type.
 */
using Seldevel.ScriptedDOMPage;


namespace IxdaRex;

internal sealed class LineStackSymbolDictionary
{
	internal static RangeControlHtmlElement PublishGroup(object colorInstance)
	{
		return colorInstance as RangeControlHtmlElement;
	}
}
