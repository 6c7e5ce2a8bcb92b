using System;
using ActiproSoftware.Shared;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Snippets;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Snippets.Xml;


namespace IxdaRex;

internal sealed class OutlineDesignerSymbolDictionary
{
	/// <summary>
	/// Returns the ToolbarLoader handle; no instance is built and no static constructor runs.
	/// </summary>
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ToolbarLoader).TypeHandle;
	}
}
