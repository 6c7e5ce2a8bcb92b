/*
 * Supplies the runtime type handle of ConfigHelper, taking no arguments.
 */
using System;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class DialogSettings
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(ConfigHelper).TypeHandle;
  }
}
