/*
 * Reports whether the first TimeSpan is strictly longer, so equal spans give false.
 */
using System;
using System.Diagnostics.Contracts;
using Stream = System.IO.Stream;

namespace CoreLib
{
  sealed class ComponentResolver
  {
    internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) => colorInstance > nextAddress;
  }
}
