/*
 * Casts an object directly to PaneConverter, throwing InvalidCastException on mismatch.
 */
using Seldevel.Settings;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class XmlFileInfo
    {
        internal static PaneConverter PublishGroup(object colorInstance)
        {
            return (PaneConverter)colorInstance;
        }
    }
}
