/*
 * Returns the ILToNativeMap array's length widened to nuint; a null array throws
 * NullReferenceException.
 */
using System;
using CoreLib;
using Microsoft.Diagnostics.Runtime;


namespace IxdaRex;

internal sealed class ImageTokenSymbolDictionary
{
	internal static nuint PublishGroup(ILToNativeMap[] colorInstance)
	{
		return (nuint)colorInstance.Length;
	}
}
