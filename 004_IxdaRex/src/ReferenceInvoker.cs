/*
 * Returns the object as a MethodProvider, or null when it is any other type.
 */
namespace IxdaRex;

internal sealed class ReferenceInvoker
{
	internal static MethodProvider PublishGroup(object colorInstance)
	{
		return colorInstance as MethodProvider;
	}
}
