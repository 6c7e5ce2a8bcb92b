/*
 * Casts the object to ContextEventArgs; an object of any other type throws InvalidCastException.
 */
using CoreLib;


namespace IxdaRex;

internal sealed class OutlineSite
{
	internal static ContextEventArgs PublishGroup(object colorInstance)
	{
		return (ContextEventArgs)colorInstance;
	}
}
