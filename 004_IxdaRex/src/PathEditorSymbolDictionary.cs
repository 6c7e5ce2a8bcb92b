/*
 * Returns the object as a Win32Exception, or null for null or any other type.
 */
using System.ComponentModel;


namespace IxdaRex;

internal sealed class PathEditorSymbolDictionary
{
	internal static Win32Exception PublishGroup(object colorInstance)
	{
		return colorInstance as Win32Exception;
	}
}
