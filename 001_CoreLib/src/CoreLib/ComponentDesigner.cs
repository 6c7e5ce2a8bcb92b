/*
 * Casts an object to StubManager, throwing InvalidCastException on a type mismatch.
 */
using System;

namespace CoreLib
{
  sealed class ComponentDesigner
  {
    internal static StubManager PublishGroup(Object colorInstance) => (StubManager)colorInstance;
  }
}
