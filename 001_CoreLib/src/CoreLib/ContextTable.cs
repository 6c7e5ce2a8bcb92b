/*
 * Casts an object to a string array; null passes through unchanged.
 */
using System;

namespace CoreLib
{
  sealed class ContextTable
  {
    internal static string[] PublishGroup(Object colorInstance) => (String[])colorInstance;
  }
}
