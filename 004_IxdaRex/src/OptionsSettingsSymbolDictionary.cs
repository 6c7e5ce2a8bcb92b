/*
 * Casts the object to ListCollectionView; other types throw InvalidCastException, and null returns
 * null.
 */
using System.Windows.Data;


namespace IxdaRex;

internal sealed class OptionsSettingsSymbolDictionary
{
	internal static ListCollectionView PublishGroup(object colorInstance)
	{
		return (ListCollectionView)colorInstance;
	}
}
