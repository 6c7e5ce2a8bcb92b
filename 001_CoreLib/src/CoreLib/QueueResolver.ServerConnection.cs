/*
 * Bundles the proxies a client uses to reach a server, namely the ping server, licence, alert and
 * screen services, into one connection object, and builds its target and summary column tables
 * from the server's host stat definitions. The static Create overloads are the only way to build
 * one: they subscribe to transport state, set the licence service, await the ping-server setup,
 * then fill the remaining properties. A later PublishGroup event rebuilds both tables, and a
 * transport drop to Disconnected raises ForcefullyDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CoreLib;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.SessionSyncState;
using Remoting;
using ScreenService;
using Utils;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib
{
	public partial class QueueResolver : RemotableService, IPingServer, IDisposable
	{
		public delegate long? PaneAttribute();
	}
}

namespace Seldevel.Controller
{
	public class ServerConnections : List<ServerConnection>
	{

	}

	public class ServerConnection
	{
		public IPingServer PingServer { get; private set; }

		public Licensing.ILicenseService LicenseService { get; private set; }

		public Licensing.ILicense License => LicenseService.GetCurrent();

		public Alerts.IAlertSystem AlertSystem { get; private set; }

		public IClientTransport Transport { get; private set; }

		public IScreenService ScreenService { get; private set; }

		/// <summary>
		/// Only subscribes to connection changes; a null transport is skipped, and the Transport
		/// property is set later by Create.
		/// </summary>
		private ServerConnection(IClientTransport transport)
		{
			if (transport != null)
				transport.ConnectionChangedEvent += Transport_ConnectionChangedEvent;
		}

		public BitmapTable TargetColumnDefs;
		public BitmapTable SummaryColumnDefs;

		public HostStatDefCollection AllStatDefs { get; private set; }

		private async Task SetPingServer(IPingServer pingServer)
		{
            PingServer = pingServer;
		    // Keeps this default when pingServer is null, in which case both column tables stay
		    // null.
		    AllStatDefs = MemoryScope.colorInstance;
		    if (PingServer != null)
		    {
		        var allHostStatDefs = await PingServer.GetAllHostStatDefs().ConfigureAwait(false);
                var magnetoEnabled = await PingServer.IsMagnetoEnabledAsync();
		        AllStatDefs = new HostStatDefCollection(allHostStatDefs);

                // The target table is built with false here, while ResetColumnDefs passes the
                // queried magneto flag to both tables.
                TargetColumnDefs = AddinHelper.QuoteDrive(AspectToken.nextAddress, License.EffectiveMode, false, MemoryScope.colorInstance);
                TargetColumnDefs.StatDefs = AllStatDefs;
                SummaryColumnDefs = AddinHelper.QuoteDrive(AspectToken.rootNode, License.EffectiveMode, magnetoEnabled, MemoryScope.colorInstance);
                SummaryColumnDefs.StatDefs = AllStatDefs;
                // Each SetPingServer call adds another handler; the rebuild task is not awaited,
                // so the event returns at once.
                AddinHelper.PublishGroup += () =>
                {
                    var _ = ResetColumnDefs();
                };
                allHostStatDefs = GroupTree.colorInstance;
            }
		}

		public event Action ForcefullyDisconnected;

		public static async Task<ServerConnection> Create(IClientTransport transport, IPingServer pingServer,
			Licensing.ILicenseService licenseService, Alerts.IAlertSystem alertSystem, IScreenService screenService)
		{
			var con = new ServerConnection(transport);
			con.LicenseService = licenseService;
			// LicenseService must be assigned before this call, because SetPingServer reads
			// License, which calls LicenseService.GetCurrent(); AlertSystem, Transport and
			// ScreenService are still null while it runs.
			await con.SetPingServer(pingServer).ConfigureAwait(false);
			con.AlertSystem = alertSystem;
			con.Transport = transport;
			con.ScreenService = screenService;
			return con;
		}

		/// <summary>
		/// The connection over a connected client transport: proxies of the ping server, licence
		/// service, alert system and screen service, named as the service host serves them.
		/// </summary>
		public static Task<ServerConnection> Create(IClientTransport transport)
		{
			return Create(transport, new ToolboxSerializer("PingServer", transport), new ActivityDesigner(ViewTree.PublishGroup(64278), transport),
				new DiskManager(ViewTree.PublishGroup(93775), transport), new ImageList(ScreenResources.Literals.LangClientTreeSearch, transport));
		}

		private async Task ResetColumnDefs()
		{
			// Re-queries the flag on every rebuild, then replaces both tables and reattaches the
			// current AllStatDefs.
			var magnetoEnabled = await PingServer.IsMagnetoEnabledAsync().ConfigureAwait(false);

            TargetColumnDefs = AddinHelper.QuoteDrive(AspectToken.nextAddress, License.EffectiveMode, magnetoEnabled, MemoryScope.colorInstance);
            TargetColumnDefs.StatDefs = AllStatDefs;
            SummaryColumnDefs = AddinHelper.QuoteDrive(AspectToken.rootNode, License.EffectiveMode, magnetoEnabled, MemoryScope.colorInstance);
            SummaryColumnDefs.StatDefs = AllStatDefs;
		}

		private void Transport_ConnectionChangedEvent(IClientTransport transport, ConnectionState state)
		{
			// Connecting or other states are ignored.
			if (state == ConnectionState.Disconnected)
			{
			    ForcefullyDisconnected?.Invoke();
			}
		}
	}
}
