using System.Windows.Forms;


namespace IxdaRex;

internal sealed class ProcessEventArgsSymbolDictionary
{
	internal static MenuItem[] PublishGroup(int colorInstance)
	{
		// Creates Windows Forms MenuItem slots that are all null, so no menu items are made.
		return new MenuItem[colorInstance];
	}
}
