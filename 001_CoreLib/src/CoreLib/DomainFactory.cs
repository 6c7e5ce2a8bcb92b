/*
 * Returns a UnicastIPAddressInformation array's length as nuint.
 */
using System;
using System.Net.NetworkInformation;

namespace CoreLib
{
  sealed class DomainFactory
  {
    internal static nuint PublishGroup(UnicastIPAddressInformation[] colorInstance) =>(nuint)colorInstance.Length;
  }
}
