/*
 * Casts an object to the non-generic IList; arrays and List<T> qualify, while a non-list sequence
 * such as a HashSet throws InvalidCastException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics.Eventing.Reader;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Jint;
using Newtonsoft.Json;
using Seldevel.Licensing;

namespace CoreLib
{
  sealed class DeviceStream
  {
    internal static IList PublishGroup(Object colorInstance)=>(IList)colorInstance;
  }
}
