/*
 * Shifts a DateTime by a TimeSpan; leaving DateTime's range throws ArgumentOutOfRangeException.
 */
using System;

namespace CoreLib
{
  sealed class ClientConverter
  {
    internal static DateTime PublishGroup(DateTime colorInstance, TimeSpan nextAddress) => colorInstance + nextAddress;
  }
}
