/*
 * Casts the object to CommandBinding; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Windows.Input;


namespace IxdaRex;

internal sealed class ResourceDictionary
{
	internal static CommandBinding PublishGroup(object colorInstance)
	{
		return (CommandBinding)colorInstance;
	}
}
