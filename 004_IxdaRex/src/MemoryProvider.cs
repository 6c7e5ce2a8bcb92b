/*
 * Casts the object to Canvas; a non-Canvas throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class MemoryProvider
{
	internal static Canvas PublishGroup(object colorInstance)
	{
		return (Canvas)colorInstance;
	}
}
