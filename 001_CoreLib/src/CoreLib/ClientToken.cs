/*
 * Returns a double array's length as nuint; the cast cannot lose data because lengths are never
 * negative.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class ClientToken
  {
    internal static nuint PublishGroup(double[] colorInstance) =>
      (nuint)colorInstance.Length;
  }
}
