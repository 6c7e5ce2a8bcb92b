/*
 * Casts an object to HttpWebRequest; a null input yields null, and a mismatched type throws.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class AddinList
  {
    internal static HttpWebRequest PublishGroup(Object colorInstance) => (HttpWebRequest)colorInstance;
  }
}
