using System.Drawing.Drawing2D;
using System.Windows.Media.Effects;


namespace IxdaRex;

internal sealed class MenuItemContextSymbolDictionary
{
	/// <summary>
	/// Direct cast: an object that is not a ManageSessionsDialog throws InvalidCastException, and
	/// null returns null.
	/// </summary>
	internal static ManageSessionsDialog PublishGroup(object colorInstance)
	{
		return (ManageSessionsDialog)colorInstance;
	}
}
