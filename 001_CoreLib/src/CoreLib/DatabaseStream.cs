/*
 * Supplies the runtime type handle of ExpandoObject, taking no arguments.
 */
using System;
using System.Dynamic;
using System.Reflection.Emit;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DatabaseStream
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(ExpandoObject).TypeHandle;
  }
}
