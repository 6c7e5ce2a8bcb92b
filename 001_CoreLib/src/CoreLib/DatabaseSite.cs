/*
 * Casts an object to an event handler receiving PacketInformation; null passes through.
 */
using System;
using Seldevel.PacketGenerator;

namespace CoreLib
{
  sealed class DatabaseSite
  {
    internal static EventHandler<PacketInformation> PublishGroup(Object colorInstance) =>(EventHandler<PacketInformation>)colorInstance;
  }
}
