/*
 * Subtracts the second TimeSpan from the first, so 5s minus 8s gives -3s; overflow throws
 * OverflowException.
 */
using System;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class EditorList
  {
    internal static TimeSpan PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) => colorInstance - nextAddress;
  }
}
