/*
 * Casts an object to BaseConfiguration directly, so an object of any other type throws
 * InvalidCastException.
 */
using Microsoft.AspNetCore.Mvc;
using Seldevel.Settings;

namespace WebInterface
{
    internal sealed class DiskSetSymbolDictionary
    {
        internal static BaseConfiguration PublishGroup(object value)
        {
            return (BaseConfiguration)value;
        }
    }
}
