/*
 * Returns an object array's length as nuint; null throws NullReferenceException.
 */
using System;
using System.IO.Compression;

namespace CoreLib
{
  sealed class ClientContext
  {
      internal static nuint PublishGroup(Object[] colorInstance) =>(nuint)colorInstance.Length;
  }
}
