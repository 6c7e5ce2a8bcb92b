/*
 * Allocates a BookmarkEventArgs array of the given length, slots at their default.
 */
using System;
using Seldevel.Common;

namespace CoreLib
{
  sealed class DomainList
  {
    internal static BookmarkEventArgs[] PublishGroup(Int32 colorInstance) =>new BookmarkEventArgs[colorInstance];
  }
}
