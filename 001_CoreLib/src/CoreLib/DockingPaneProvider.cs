/*
 * Casts an object to SerializableSettings, throwing InvalidCastException when the object is of
 * another type.
 */
using System;
using MagHubShared;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class DockingPaneProvider
  {
    internal static SerializableSettings PublishGroup(Object colorInstance) => (SerializableSettings)colorInstance;
  }
}
