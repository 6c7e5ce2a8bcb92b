/*
 * Allocates an IRouteHostStat array of the given length with every slot null.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Seldevel.Model;

namespace CoreLib
{
  sealed class DirectoryService
  {
    internal static IRouteHostStat[] PublishGroup(Int32 colorInstance) =>new IRouteHostStat[colorInstance];
  }
}
