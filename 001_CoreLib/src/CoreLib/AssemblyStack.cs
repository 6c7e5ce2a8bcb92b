/*
 * Casts an object to OptionsDictionary, throwing InvalidCastException on a type mismatch.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class AssemblyStack
  {
    internal static OptionsDictionary PublishGroup(Object colorInstance) { return (OptionsDictionary)colorInstance; }
  }
}
