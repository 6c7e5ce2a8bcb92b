/*
 * Casts an object to AspectConverter, throwing InvalidCastException when the object is of another
 * type rather than returning null.
 */
using System;
using System.Diagnostics.Contracts;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Stream = System.IO.Stream;

namespace CoreLib
{
  sealed class DomainStream
  {
    internal static AspectConverter PublishGroup(Object colorInstance) => (AspectConverter)colorInstance;
  }
}
