/*
 * Clears a nullable double passed by ref, so afterwards HasValue is false rather than holding
 * zero.
 */
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;

using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SymbolInfo
    {
        internal static void PublishGroup(ref double? colorInstance)
        {
            colorInstance = default(double?);
        }
    }
}
