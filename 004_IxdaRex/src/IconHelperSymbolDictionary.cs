/*
 * Returns the object as an OperationCanceledException, or null when it is any other type.
 */
using System;


namespace IxdaRex;

internal sealed class IconHelperSymbolDictionary
{
	internal static OperationCanceledException PublishGroup(object colorInstance)
	{
		return colorInstance as OperationCanceledException;
	}
}
