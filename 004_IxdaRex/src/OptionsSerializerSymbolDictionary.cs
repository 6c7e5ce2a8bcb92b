/*
 * Resets the caller's TaskAwaiter<IList<AlertLogEntryModel>> to default, so the variable no longer
 * references the awaited task or its list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IxdaRex.WPF.Alerts;


namespace IxdaRex;

internal sealed class OptionsSerializerSymbolDictionary
{
	internal static void PublishGroup(ref TaskAwaiter<IList<AlertLogEntryModel>> colorInstance)
	{
		colorInstance = default;
	}
}
