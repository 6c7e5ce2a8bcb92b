/*
 * Returns a NetworkInterfaceData array's length as nuint.
 */
using Seldevel.PacketGenerator;
using System;

namespace CoreLib
{
  sealed class ComponentSet
  {
    internal static nuint PublishGroup(NetworkInterfaceData[] colorInstance) => (nuint)colorInstance.Length;
  }
}
