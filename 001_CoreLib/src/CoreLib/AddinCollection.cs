/*
 * Casts an object to a StackTrace array; null passes through, while any other type throws
 * InvalidCastException.
 */
using System;
using System.Diagnostics;
using Seldevel.Common;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class AddinCollection
  {
    internal static StackTrace[] PublishGroup(Object colorInstance) { return (StackTrace[])colorInstance; }
  }
}
