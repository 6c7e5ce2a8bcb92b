/*
 * Returns how many ExceptionBundle entries an array holds, as an nuint; a null array throws
 * NullReferenceException.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
  sealed class DeploymentTree
  {
    internal static nuint PublishGroup(ExceptionBundle[] colorInstance) => (nuint)colorInstance.Length;
  }
}
