/*
 * Adds two TimeSpans; a sum beyond TimeSpan's range throws OverflowException.
 */
using System;

namespace CoreLib
{
  sealed class ConfigSet
  {
    internal static TimeSpan PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) => colorInstance + nextAddress;
  }
}
