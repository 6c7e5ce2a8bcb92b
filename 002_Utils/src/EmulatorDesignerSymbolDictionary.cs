/*
 * Casts to Seldevel.Utils.Enumeration, throwing InvalidCastException if the object is another
 * type.
 */
namespace Utils
{
    internal sealed class EmulatorDesignerSymbolDictionary
    {
        internal static Seldevel.Utils.Enumeration PublishGroup(object value)
        {
            return (Seldevel.Utils.Enumeration) value;
        }
    }
}
