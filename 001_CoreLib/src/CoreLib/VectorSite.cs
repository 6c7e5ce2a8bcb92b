/*
 * Keeps one static ReadResourceFileDelegate from Seldevel.Settings, starting null.
 */
using Seldevel.Settings;

namespace CoreLib;

internal sealed class VectorSite
{
    internal static ReadResourceFileDelegate colorInstance;
}
