/*
 * Casts an object to ClientSentinelInfo, throwing InvalidCastException when it is another type.
 */
using System;
using Seldevel.Controller;

namespace CoreLib
{
  sealed class ActivityOptions
  {
    internal static ClientSentinelInfo PublishGroup(Object colorInstance) { return (ClientSentinelInfo)colorInstance; }
  }
}
