/*
 * Casts an object to SelectionTable, throwing InvalidCastException on a type mismatch.
 */
using System;
using System.Net.WebSockets;

namespace CoreLib
{
  sealed class ComponentQueue
  {
    internal static SelectionTable PublishGroup(Object colorInstance) { return (SelectionTable)colorInstance; }
  }
}
