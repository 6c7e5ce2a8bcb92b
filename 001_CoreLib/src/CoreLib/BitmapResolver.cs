/*
 * Casts an object to ComponentList, throwing InvalidCastException when it is another type.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Versioning;

namespace CoreLib
{
  sealed class BitmapResolver
  {
    internal static ComponentList PublishGroup(Object colorInstance) => (ComponentList)colorInstance;
  }
}
