using System.Drawing.Drawing2D;
using System.Windows.Media.Effects;


namespace IxdaRex;

internal sealed class MenuItemContextSymbolDictionary
{
	/// <summary>
	/// Direct cast: an object that is not a ConnectionResolver throws InvalidCastException, and
	/// null returns null.
	/// </summary>
	internal static ConnectionResolver PublishGroup(object colorInstance)
	{
		return (ConnectionResolver)colorInstance;
	}
}
