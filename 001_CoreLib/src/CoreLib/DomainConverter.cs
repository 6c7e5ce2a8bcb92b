/*
 * Reports whether the first TimeSpan is strictly shorter; equal spans give false.
 */
using System;

namespace CoreLib
{
  sealed class DomainConverter
  {
    internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) => colorInstance < nextAddress;
  }
}
