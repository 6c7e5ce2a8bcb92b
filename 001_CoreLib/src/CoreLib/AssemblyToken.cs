/*
 * Supplies the runtime type handle of TargetInvocationException, taking no arguments.
 */
using System;

namespace CoreLib
{
  sealed class AssemblyToken
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(System.Reflection.TargetInvocationException).TypeHandle;
  }
}
