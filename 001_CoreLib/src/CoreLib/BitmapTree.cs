/*
 * Casts an object to IconSettings, throwing InvalidCastException on a type mismatch.
 */
using System;

namespace CoreLib
{
  sealed class BitmapTree
  {
    internal static IconSettings PublishGroup(Object colorInstance) { return (IconSettings)colorInstance; }
  }
}
