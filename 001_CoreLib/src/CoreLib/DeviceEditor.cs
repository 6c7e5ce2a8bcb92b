/*
 * Casts an object to the non-generic IEnumerable, so strings, arrays and collections all qualify.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DeviceEditor
  {
    internal static System.Collections.IEnumerable PublishGroup(Object colorInstance) => (System.Collections.IEnumerable)colorInstance;
  }
}
