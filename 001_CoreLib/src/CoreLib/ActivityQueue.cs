/*
 * Supplies the runtime type handle of System.IO.Stream, with no input needed.
 */
using System;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class ActivityQueue
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(System.IO.Stream).TypeHandle;
  }
}
