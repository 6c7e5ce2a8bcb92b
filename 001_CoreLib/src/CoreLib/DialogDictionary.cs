/*
 * Casts an object to ConfigToken, throwing InvalidCastException when the object is of another
 * type.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DialogDictionary
  {
    internal static ConfigToken PublishGroup(Object colorInstance) => (ConfigToken)colorInstance;
  }
}
