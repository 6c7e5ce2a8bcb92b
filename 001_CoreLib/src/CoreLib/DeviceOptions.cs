/*
 * Supplies the runtime type handle of PluginLoader, taking no arguments.
 */
using System;
using System.Reflection.Emit;
using Newtonsoft.Json;
using String = System.String;

namespace CoreLib
{
  sealed class DeviceOptions
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(PluginLoader).TypeHandle;
  }
}
