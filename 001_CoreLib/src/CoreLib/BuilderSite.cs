/*
 * Supplies the runtime type handle of HttpClient, taking no arguments.
 */
using System;
using System.Net.Http;
using Seldevel.Persistence;

namespace CoreLib
{
  sealed class BuilderSite
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(HttpClient).TypeHandle;
  }
}
