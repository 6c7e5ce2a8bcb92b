/*
 * Casts an object to MemoryEditor, throwing InvalidCastException on a type mismatch.
 */
using System;

namespace CoreLib
{
  sealed class BuilderDesigner
  {
    internal static MemoryEditor PublishGroup(Object colorInstance) => (MemoryEditor)colorInstance;
  }
}
