/*
 * Converts a TextSnapshotRange to a TextRange through the explicit conversion that the Actipro
 * text types define.
 */
using ActiproSoftware.Text;

namespace IxdaRex
{
    internal sealed class OutlineAttributeSymbolDictionary
    {
        internal static TextRange PublishGroup(TextSnapshotRange colorInstance)
        {
            return (TextRange)colorInstance;
        }
    }
}
