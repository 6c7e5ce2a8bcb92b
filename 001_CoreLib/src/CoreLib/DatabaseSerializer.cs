/*
 * Casts an object to NetworkAttribute, throwing InvalidCastException on a mismatch.
 */
using System;
using MailKit.Search;

namespace CoreLib
{
  sealed class DatabaseSerializer
  {
    internal static NetworkAttribute PublishGroup(Object colorInstance) => (NetworkAttribute)colorInstance;
  }
}
