/*
 * Returns the RuntimeTypeHandle of ToolbarLoader, fixed at compile time through typeof, without
 * needing an instance.
 */
using System;
using ActiproSoftware.Windows.Controls.SyntaxEditor;


namespace IxdaRex;

internal sealed class OutlineDesignerSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ToolbarLoader).TypeHandle;
	}
}
