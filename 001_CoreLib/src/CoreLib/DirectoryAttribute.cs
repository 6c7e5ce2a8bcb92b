/*
 * Views an object as SettingsBase, or null when it is another type.
 */
using System;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class DirectoryAttribute
  {
    internal static SettingsBase PublishGroup(Object colorInstance) => colorInstance as SettingsBase;
  }
}
