/*
 * Casts an object to SelectionStream, throwing InvalidCastException on a type mismatch.
 */
using System;

namespace CoreLib
{
  sealed class AssemblySite
  {
    internal static SelectionStream PublishGroup(Object colorInstance) { return (SelectionStream)colorInstance; }
  }
}
