/*
 * Returns the runtime type handle of DeviceInfoColumnType, obtained from typeof, so it needs no
 * value and is the same on every call.
 */
using Seldevel.NetworkDiscovery;
using System;
using System.Net.NetworkInformation;

namespace IxdaRex
{
    internal sealed class ControlScopeSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(Seldevel.NetworkDiscovery.DeviceInfoColumnType).TypeHandle;
        }
    }
}
