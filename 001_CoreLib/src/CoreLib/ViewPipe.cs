/*
 * Declares three delegates, over alert action arguments, a packet and protocol configuration, plus
 * static slots for a sentinel info list and an AngleSharp DOM event.
 */
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;

namespace CoreLib;

/// <summary>
/// IAlertSystem.ClientAlertActionFired is declared with this delegate type.
/// </summary>
public delegate void ViewAttribute(Seldevel.Alerts.IClientAlertActionEventArgs args);

public delegate void ViewInfo(PacketInformation packet);

public delegate void ViewList(IMaghubProtocolConfiguredArgs args);

internal sealed class ViewOptions
{
    internal static List<ClientSentinelInfo> colorInstance;
}

internal sealed class ViewSettings
{
    internal static AngleSharp.Dom.Events.Event colorInstance;
}
