/*
 * Allocates an ExceptionBundle array of the given length, each slot at its default; a negative
 * length throws OverflowException.
 */
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class ConditionContext
  {
    internal static ExceptionBundle[] PublishGroup(Int32 colorInstance) => new ExceptionBundle[colorInstance];
  }
}
