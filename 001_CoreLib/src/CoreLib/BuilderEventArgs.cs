/*
 * Casts an object to MenuItemSerializer, throwing InvalidCastException on a mismatch.
 */
using System;

namespace CoreLib
{
  sealed class BuilderEventArgs
  {
    internal static MenuItemSerializer PublishGroup(Object colorInstance) => (MenuItemSerializer)colorInstance;
  }
}
