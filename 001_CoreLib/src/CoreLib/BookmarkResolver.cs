/*
 * Supplies the runtime type handle of Object, the root of every .NET type hierarchy.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class BookmarkResolver
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(Object).TypeHandle;
  }
}
