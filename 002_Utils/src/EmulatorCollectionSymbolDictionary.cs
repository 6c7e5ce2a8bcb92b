/*
 * Converts with as to EmulatorConverterSymbolDictionary, giving null for null or any other type.
 */
namespace Utils
{
    internal sealed class EmulatorCollectionSymbolDictionary
    {
        internal static EmulatorConverterSymbolDictionary PublishGroup(object value)
        {
            return value as EmulatorConverterSymbolDictionary;
        }
    }
}
