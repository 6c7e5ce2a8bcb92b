/*
 * Returns a StackFrame array's length as nuint; a null array throws.
 */
using System;
using System.Diagnostics;

namespace CoreLib
{
  sealed class ConfigLoader
  {
    internal static nuint PublishGroup(StackFrame[] colorInstance) => (nuint)colorInstance.Length;
  }
}
