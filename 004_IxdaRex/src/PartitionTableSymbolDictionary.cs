/*
 * Returns the object as a ButtonControlHtmlElement, or null when it is any other type.
 */
using Seldevel.ScriptedDOMPage;


namespace IxdaRex;

internal sealed class PartitionTableSymbolDictionary
{
	internal static ButtonControlHtmlElement PublishGroup(object colorInstance)
	{
		return colorInstance as ButtonControlHtmlElement;
	}
}
