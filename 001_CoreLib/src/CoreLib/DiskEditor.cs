using System;

namespace CoreLib
{
  sealed class DiskEditor
  {
    /// <summary>
    /// Returns the element count; a null array throws.
    /// </summary>
    internal static nuint PublishGroup(ConditionFactory.SolutionFactory[] colorInstance) => (nuint)colorInstance.Length;
  }
}
