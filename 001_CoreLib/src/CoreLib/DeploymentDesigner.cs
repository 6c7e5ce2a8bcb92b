/*
 * Reports whether two TimeSpans hold exactly the same number of ticks.
 */
using System;
using Microsoft.Win32;

namespace CoreLib
{
  sealed class DeploymentDesigner
  {
    internal static Boolean PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) =>
      colorInstance == nextAddress;
  }
}
