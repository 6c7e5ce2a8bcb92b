/*
 * Casts the object to RadioControlHtmlElement; an object of any other type throws
 * InvalidCastException.
 */
using Seldevel.ScriptedDOMPage;


namespace IxdaRex;

internal sealed class PluginLayoutSymbolDictionary
{
	internal static RadioControlHtmlElement PublishGroup(object colorInstance)
	{
		return (RadioControlHtmlElement)colorInstance;
	}
}
