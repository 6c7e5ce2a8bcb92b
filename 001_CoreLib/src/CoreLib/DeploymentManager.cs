/*
 * Casts an object to a delegate taking a string and an int.
 */
using System;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DeploymentManager
  {
    internal static Action<string, int> PublishGroup(object colorInstance) => (Action<string, int>)colorInstance;
  }
}
