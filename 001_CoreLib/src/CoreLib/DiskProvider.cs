/*
 * Casts an object to a Newtonsoft JValue; a JObject or JArray throws InvalidCastException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
  sealed class DiskProvider
  {
    internal static JValue PublishGroup(Object colorInstance) => (JValue)colorInstance;
  }
}
