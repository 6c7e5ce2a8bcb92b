/*
 * Supplies the runtime type handle of Int32, taking no arguments.
 */
using System;

namespace CoreLib
{
  sealed class BookmarkSite
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(Int32).TypeHandle;
  }
}
