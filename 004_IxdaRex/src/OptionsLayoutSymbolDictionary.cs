

/*
 * Casts the object to TextFileDictionary; an object of any other type throws InvalidCastException.
 */
namespace IxdaRex;

internal sealed class OptionsLayoutSymbolDictionary
{
	internal static TextFileDictionary PublishGroup(object colorInstance)
	{
		return (TextFileDictionary)colorInstance;
	}
}
