/*
 * Casts an object to SymbolSettings, throwing InvalidCastException on a mismatch.
 */
using System;
using Seldevel.Persistence;

namespace CoreLib
{
  sealed class ComponentService
  {
    internal static SymbolSettings PublishGroup(Object colorInstance) => (SymbolSettings)colorInstance;
  }
}
