/*
 * Returns the ISessionAlertConfig array's length widened to nuint; a null array throws
 * NullReferenceException.
 */
using Seldevel.Alerts;


namespace IxdaRex;

internal sealed class PaneTableSymbolDictionary
{
	internal static nuint PublishGroup(ISessionAlertConfig[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
