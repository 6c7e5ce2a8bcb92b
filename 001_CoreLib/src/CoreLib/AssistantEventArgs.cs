/*
 * Returns a ReferenceInfo array's length as nuint; an empty array gives 0.
 */
using System;
using System.Net.Sockets;

namespace CoreLib
{
  sealed class AssistantEventArgs
  {
    internal static nuint PublishGroup(ReferenceInfo[] colorInstance) => (nuint)colorInstance.Length;
  }
}
