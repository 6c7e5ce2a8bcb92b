/*
 * Casts an object to GroupSettings, throwing InvalidCastException on a mismatch.
 */
using System;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class DialogEventArgs
  {
    internal static GroupSettings PublishGroup(Object colorInstance) => (GroupSettings)colorInstance;
  }
}
