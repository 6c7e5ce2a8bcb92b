/*
 * Allocates a DateTime array of the given length, every element DateTime.MinValue.
 */
using System;

namespace CoreLib
{
  sealed class ContextTree
  {
    internal static DateTime[] PublishGroup(Int32 colorInstance) => new DateTime[colorInstance];
  }
}
