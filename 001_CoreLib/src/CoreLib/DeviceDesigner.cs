/*
 * Casts an object to ViewAttribute, throwing InvalidCastException on a mismatch.
 */
using System;

namespace CoreLib
{
  sealed class DeviceDesigner
  {
    internal static ViewAttribute PublishGroup(Object colorInstance) => (ViewAttribute)colorInstance;
  }
}
