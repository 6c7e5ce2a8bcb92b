/*
 * Allocates an object array of the given length with every slot null; a negative length throws
 * OverflowException.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Cache;
using System.Net.Sockets;
using System.Security;
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib
{
  sealed class ClientTable
  {
    internal static Object[] PublishGroup(Int32 colorInstance) => new Object[colorInstance];
  }
}
