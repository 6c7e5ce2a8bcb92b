/*
 * Casts the object to Label; a non-Label throws InvalidCastException, and null returns null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class NetworkQueue
{
	internal static Label PublishGroup(object colorInstance)
	{
		return (Label)colorInstance;
	}
}
