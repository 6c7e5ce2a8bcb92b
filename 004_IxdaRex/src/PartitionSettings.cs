/*
 * Casts the object to Button; a non-Button throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class PartitionSettings
{
	internal static Button PublishGroup(object colorInstance)
	{
		return (Button)colorInstance;
	}
}
