/*
 * Clears a nullable DateTime passed by ref, so afterwards HasValue is false.
 */
using Newtonsoft.Json.Linq;
using System;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class RegistryStream
    {
        internal static void PublishGroup(ref DateTime? colorInstance)
        {
            colorInstance = default(DateTime?);
        }
    }
}
