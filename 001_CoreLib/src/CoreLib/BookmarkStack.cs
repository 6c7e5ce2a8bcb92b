/*
 * Returns how many string factories an array holds as nuint; the factories themselves are not
 * invoked, and a null array throws.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class BookmarkStack
  {
    internal static nuint PublishGroup(Func<System.String>[] colorInstance) =>(nuint)colorInstance.Length;
    
  }
}
