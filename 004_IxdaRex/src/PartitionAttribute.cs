/*
 * Casts the object to MethodInfo; other members throw InvalidCastException, and null returns null.
 */
using System.Reflection;


namespace IxdaRex;

internal sealed class PartitionAttribute
{
	internal static MethodInfo PublishGroup(object colorInstance)
	{
		return (MethodInfo)colorInstance;
	}
}
