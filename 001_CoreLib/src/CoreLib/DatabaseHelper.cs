/*
 * Casts an object to TemplateService; an object of another type throws InvalidCastException here
 * rather than failing later.
 */
using System;
using System.Net.Sockets;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class DatabaseHelper
  {
    internal static TemplateService PublishGroup(Object colorInstance) => (TemplateService)colorInstance;
  }
}
