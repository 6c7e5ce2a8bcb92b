/*
 * Supplies the runtime type handle of the Seldevel.Settings SettingAttribute type.
 */
using System;
using MagHubShared;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class Assistant
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(Seldevel.Settings.SettingAttribute).TypeHandle;
  }
}
