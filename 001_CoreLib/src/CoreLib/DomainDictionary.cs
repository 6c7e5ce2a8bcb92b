/*
 * Supplies the runtime type handle of System.Void, the type used for methods that return nothing.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class DomainDictionary
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(void).TypeHandle;
  }
}
