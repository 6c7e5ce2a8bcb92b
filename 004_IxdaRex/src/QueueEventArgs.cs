/*
 * Casts the object to MainWindow; a non-MainWindow throws InvalidCastException, and null returns
 * null.
 */
using IxdaRex.WPF;


namespace IxdaRex;


internal sealed class QueueEventArgs
{
	internal static MainWindow PublishGroup(object colorInstance)
	{
		return (MainWindow)colorInstance;
	}
}
