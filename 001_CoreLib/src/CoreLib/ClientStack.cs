/*
 * Returns a byte array's length as nuint; an empty array gives 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class ClientStack
  {
    internal static nuint PublishGroup(Byte[] colorInstance) =>(nuint)colorInstance.Length;
  }
}
