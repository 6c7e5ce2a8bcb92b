/*
 * Supplies the runtime type handle of UInt64, taking no arguments.
 */
using System;

namespace CoreLib
{
  sealed class DockingPaneFactory
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(UInt64).TypeHandle;
  }
}
