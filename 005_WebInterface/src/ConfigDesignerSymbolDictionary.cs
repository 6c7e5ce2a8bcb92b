/*
 * Casts an object to BitmapTable directly, throwing InvalidCastException on another type.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class ConfigDesignerSymbolDictionary
    {
        internal static BitmapTable PublishGroup(object value)
        {
            return (BitmapTable)value;
        }
    }
}
