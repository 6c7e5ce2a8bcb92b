/*
 * Returns the RuntimeTypeHandle of the nested ScriptEditor.CustomCommands type, obtained through
 * typeof.
 */
using System;
using IxdaRex.WPF;


namespace IxdaRex;

internal sealed class PcitureStreamSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ScriptEditor.CustomCommands).TypeHandle;
	}
}
