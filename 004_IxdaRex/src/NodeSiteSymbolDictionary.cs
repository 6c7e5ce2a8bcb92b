/*
 * Returns the object as a TextBoxControlHtmlElement, or null when it is any other type.
 */
using Seldevel.ScriptedDOMPage;


namespace IxdaRex;

internal sealed class NodeSiteSymbolDictionary
{
	internal static TextBoxControlHtmlElement PublishGroup(object colorInstance)
	{
		return colorInstance as TextBoxControlHtmlElement;
	}
}
