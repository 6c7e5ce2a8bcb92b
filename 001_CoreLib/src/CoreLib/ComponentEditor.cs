/*
 * Casts an object to QueueDesigner, throwing InvalidCastException on a mismatch.
 */
using System;
using System.ComponentModel;
using MagHubShared;

namespace CoreLib
{
  sealed class ComponentEditor
  {
    internal static QueueDesigner PublishGroup(Object colorInstance) =>(QueueDesigner)colorInstance;
  }
}
