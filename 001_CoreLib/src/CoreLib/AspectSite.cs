/*
 * Supplies the runtime type handle of ComponentList, taking no arguments.
 */
using System;

namespace CoreLib
{
  sealed class AspectSite
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(ComponentList).TypeHandle;
  }
}
