/*
 * Casts an object to a delegate taking a StoreFactory.
 */
using System;

namespace CoreLib
{
  sealed class DeploymentLayout
  {
    internal static Action<StoreFactory> PublishGroup(Object colorInstance) => (Action<StoreFactory>)colorInstance;
  }
}
