/*
 * Returns how many network interfaces an array holds, as an nuint.
 */
using System;
using System.Net.NetworkInformation;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class BuilderHelper
  {
    internal static nuint PublishGroup(NetworkInterface[] colorInstance) => (nuint)colorInstance.Length;
  }
}
