/*
 * Returns a SolutionFactory array's length as int; null throws NullReferenceException.
 */
using System;

namespace CoreLib
{
  sealed class DiskEditor
  {
    internal static int PublishGroup(ConditionFactory.SolutionFactory[] colorInstance) => colorInstance.Length;
  }
}
