/*
 * Returns the object as a SummaryWindow, or null when it is any other type.
 */
using IxdaRex.WPF;


namespace IxdaRex;

internal sealed class NetworkResolverSymbolDictionary
{
	internal static SummaryWindow PublishGroup(object colorInstance)
	{
		return colorInstance as SummaryWindow;
	}
}
