/*
 * Casts an object to ProjectInfo, throwing InvalidCastException on a type mismatch.
 */
using System;

namespace CoreLib
{
  sealed class CommandOptions
  {
    internal static ProjectInfo PublishGroup(Object colorInstance) { return (ProjectInfo)colorInstance; }
  }
}
