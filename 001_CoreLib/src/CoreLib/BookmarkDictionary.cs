/*
 * Casts an object to SharedConfiguration, throwing InvalidCastException on a type mismatch.
 */
using System;
using Newtonsoft.Json;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class BookmarkDictionary
  {
    internal static SharedConfiguration PublishGroup(Object colorInstance) { return (SharedConfiguration)colorInstance; }
  }
}
