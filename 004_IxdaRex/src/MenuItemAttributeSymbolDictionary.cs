/*
 * Returns the RuntimeTypeHandle of ImageStream, which typeof fixes at compile time.
 */
using System;


namespace IxdaRex;

internal sealed class MenuItemAttributeSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ImageStream).TypeHandle;
	}
}
