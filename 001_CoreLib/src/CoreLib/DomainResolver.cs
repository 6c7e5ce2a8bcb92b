/*
 * Allocates a JsonConverter array of the given length with every slot null; a negative length
 * throws OverflowException.
 */
using System;
using System.Diagnostics.Contracts;
using System.Reactive;
using System.Reactive.Linq;
using AngleSharp.Dom;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DomainResolver
  {
    internal static JsonConverter[] PublishGroup(Int32 colorInstance) =>new JsonConverter[colorInstance];
  }
}
