/*
 * Reports whether two DateTimes differ in ticks; their Kind is ignored.
 */
using System;

namespace CoreLib
{
  sealed class ConfigResolver
  {
    internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress) => colorInstance != nextAddress;
  }
}
