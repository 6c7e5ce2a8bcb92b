/*
 * Views an object as IDisposable, or null when it does not implement it.
 */
using System;

namespace CoreLib
{
  sealed class DeploymentAttribute
  {
    internal static IDisposable PublishGroup(Object colorInstance) => colorInstance as IDisposable;
  }
}
