using System.Windows.Forms;


namespace IxdaRex;

internal sealed class ProcessEventArgsSymbolDictionary
{
	internal static ToolStripMenuItem[] PublishGroup(int colorInstance)
	{
		// Creates Windows Forms menu item slots that are all null, so no menu items are made.
		return new ToolStripMenuItem[colorInstance];
	}
}
