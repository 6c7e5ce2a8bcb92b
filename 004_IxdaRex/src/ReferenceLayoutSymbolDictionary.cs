/*
 * Returns the object as an IOException, including subclasses such as FileNotFoundException,
 * otherwise null.
 */
using System.IO;


namespace IxdaRex;

internal sealed class ReferenceLayoutSymbolDictionary
{
	internal static IOException PublishGroup(object colorInstance)
	{
		return colorInstance as IOException;
	}
}
