using Utils;

namespace CoreLib
{
    internal sealed class DomainSite
    {
        internal static EmulatorConverterSymbolDictionary colorInstance;
    }
}
