/*
 * Allocates a zeroed float array of the given length; a negative length throws OverflowException.
 */
using System;

namespace CoreLib
{
  sealed class AddinInvoker
  {
    internal static System.Single[] PublishGroup(System.Int32 colorInstance) { return new System.Single[colorInstance]; }
  }
}
