/*
 * Handles the hub-facing work of the resolver: turning on the cloud-connect beta for a licensed
 * user, asking the hub's Magneto client to open a collector session for a sentinel, rendering one
 * collector's data into a byte array, and enabling Magneto from a license key. The async methods
 * check the license and client state first and throw before any setting is saved or any message is
 * sent. Small nested classes carry the values that a delegate or background task needs, and dv
 * holds plain projections over collectors, sentinels and sync states. State shared with the rest
 * of the class includes SettingStorage server settings, magHubService, progressInfos and
 * toolboxStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using Remoting;
using Seldevel;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace CoreLib
{
    public partial class QueueResolver : RemotableService, IPingServer, IDisposable
    {
        /// <summary>
        /// Saves the given protocol URL into the cloud server settings and then enables Magneto. A
        /// trial license or free mode throws before the settings are touched.
        /// </summary>
        private async Task ProcessSerializer(string protocolUrl)
        {
            EditorManager sso = this.GetCurrentLicense();

            if (sso.ActiveTrial)
                throw new CloudConnectLicenseException(ViewTree.PublishGroup(151188));

            if (this.EffectiveMode() == LicenseStatusMode.Free)
                throw new CloudConnectLicenseException(ViewTree.PublishGroup(151350));

            ServerSettings settings = SettingStorage.GetServerSettings();
            settings.CloudServerSettings.BetaEnablementProtocolUrl = protocolUrl;
            SettingStorage.SaveServerSettings(settings);

            // The settings are saved before this call, so the URL stays stored even if enabling
            // throws.
            await EnableMagnetoFromLicense(BookmarkType.PublishGroup(ViewTree.PublishGroup(151510), sso.Username));

            // Listeners get the beta state read back through IsCloudConnectBetaEnabled, not an
            // assumed true.
            cloudConnectEnabled?.Invoke(IsCloudConnectBetaEnabled());
        }
        private sealed partial class dv
        {
            /// <summary>
            /// Returns Professional no matter what; the next two methods return Unknown the same
            /// way.
            /// </summary>
            internal LicenseStatusMode PublishGroup()
            {
                return LicenseStatusMode.Professional;
            }

            internal LicenseStatusMode QuoteDrive()
            {
                return LicenseStatusMode.Unknown;
            }

            internal LicenseStatusMode NavigateControl()
            {
                return LicenseStatusMode.Unknown;
            }

            /// <summary>
            /// A pair with a null Value counts as false instead of throwing.
            /// </summary>
            internal bool AllocateFile(KeyValuePair<string, BitmapProvider> colorInstance)
            {
                return colorInstance.Value?.UnregisterPlugin ?? false;
            }

            internal string FindXmlFile(BitmapProvider colorInstance)
            {
                return colorInstance.SessionID;
            }

            internal BitmapProvider DisableDatabase(BitmapProvider colorInstance)
            {
                return colorInstance;
            }

            /// <summary>
            /// True for any status except Uninitialized. SaveServer below applies the same test.
            /// </summary>
            internal bool UncheckPane(BitmapProvider colorInstance)
            {
                CollectorStatus dt = colorInstance.Status;

                return dt != CollectorStatus.Uninitialized;
            }

            internal string QuoteBookmark(BitmapProvider colorInstance)
            {
                return colorInstance.CollectorID;
            }

            internal bool UnregisterPlugin(KeyValuePair<string, BitmapProvider> colorInstance)
            {
                return colorInstance.Value.CollectorMode == CollectorMode.Magneto;
            }

            internal ClientSentinelInfo FindAssistant(SentinelInfo colorInstance)
            {
                return ClientSentinelInfo.FromSentinelInfo(colorInstance);
            }

            internal string CloseComponent(ClientSentinelInfo colorInstance)
            {
                return colorInstance.Name;
            }

            internal IHostStatDef ClearMenuItem(IHostStatDef colorInstance)
            {
                return colorInstance;
            }

            internal bool SearchBookmark(BitmapProvider colorInstance)
            {
                return colorInstance.GetPersistenceMode() == SessionPersistenceMode.AdHoc;
            }

            /// <summary>
            /// Copies the hub's session and sentinel IDs, plus every last-seen update ID, into a
            /// new Magneto sync state. HubSessionID becomes SessionID and HubSentinelID becomes
            /// SentinelID.
            /// </summary>
            internal MagHubShared.SessionSyncState.MagnetoSessionSyncState IncreasePlugin(ISessionSyncState colorInstance)
            {
                return new MagHubShared.SessionSyncState.MagnetoSessionSyncState
                {
                    SessionID = colorInstance.HubSessionID,
                    SentinelID = colorInstance.HubSentinelID,
                    SessionUniqueID = colorInstance.SessionUniqueID,
                    LastCommentUpdateID = colorInstance.LastCommentUpdateID,
                    LastExceptionBundleID = colorInstance.LastExceptionBundleID,
                    LastHostUpdateID = colorInstance.LastHostUpdateID,
                    LastRouteID = colorInstance.LastRouteID,
                    LastSampleSetID = colorInstance.LastSampleSetID
                };
            }

            internal bool ResolveBitmap(KeyValuePair<DateTime, ProcessEditor> colorInstance)
            {
                return colorInstance.Value.IsComplete;
            }

            internal Assembly ClearIcon(ISessionSnapshot colorInstance)
            {
                return PcitureType.PublishGroup(colorInstance);
            }

            /// <summary>
            /// True for squads that do not cover all targets.
            /// </summary>
            internal bool DeleteVector(ISquadSummary colorInstance)
            {
                return !colorInstance.IsAllTargets;
            }

            internal bool SaveServer(BitmapProvider colorInstance)
            {
                CollectorStatus dt = colorInstance.Status;

                return dt != CollectorStatus.Uninitialized;
            }

            /// <summary>
            /// The result carries only the collector and session IDs; no other collector data is
            /// copied.
            /// </summary>
            internal CollectorSessionData SaveTextFile(BitmapProvider colorInstance)
            {
                return new CollectorSessionData
                {
                    CollectorID = colorInstance.CollectorID,
                    SessionID = colorInstance.SessionID
                };
            }
        }

        /// <summary>
        /// Holds the sentinel ID and request ID that the reply filter in PackageResolver compares
        /// against.
        /// </summary>
        private sealed class FileSet
        {
            public long colorInstance;

            public string RequestID;

            /// <summary>
            /// Used as the response filter. A reply counts only if its sentinel ID equals the
            /// stored one and PathCollection.PublishGroup accepts its request ID against RequestID,
            /// so a reply meant for another request on the same sentinel is not taken.
            /// </summary>
            internal bool PublishGroup(CreateNewSessionResultMessage colorInstance)
            {
                return colorInstance.SentinelID == this.colorInstance && PathCollection.PublishGroup(colorInstance.RequestUniqueID, RequestID);
            }
        }
        /// <summary>
        /// Asks the hub to create a session for a sentinel and returns the ID of the local
        /// collector built from the reply. It throws if cloud connect is not licensed, if there is
        /// no Magneto client, if the interval is rejected, if the wait times out, or if the hub
        /// reports failure.
        /// </summary>
        private async Task<string> PackageResolver(long sentinelId, TimeSpan traceInterval, string configId = null, string nextAddress = null, bool waitForFirstTrace = false)
        {
            FileSet ctx = new FileSet
            {
                colorInstance = sentinelId
            };

            if (!GetCurrentLicense().IsCloudConnectEnabled())
                throw new Exception(ViewTree.PublishGroup(151575));

            if (magHubService.MagnetoClient == null)
                throw new Exception(ViewTree.PublishGroup(151678));

            // The request ID is generated before sending so that FileSet can match the reply to
            // this request.
            ctx.RequestID = BuilderSerializer.QuoteDrive();

            // default(TimeSpan) is zero, so an interval that was not supplied is replaced by the
            // configured default before it is validated.
            if (DeploymentDesigner.PublishGroup(traceInterval, default(TimeSpan)))
            {
                TimeSpan dt = GetDefaultTraceInterval();
                traceInterval = dt;
            }

            // The interval is checked against one second after the default is applied, so the
            // default must pass this check too.
            if (DomainConverter.PublishGroup(traceInterval, TimeSpan.FromSeconds(1)))
                throw new CloudConnectException(ViewTree.PublishGroup(81491));

            CreateNewSessionResultMessage message;

            try
            {
                // The wait for the hub's reply is bounded at ten seconds. The cancellation it
                // causes is turned into the TimeoutException below.
                CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

                ServerConfiguration serverConfiguration = SettingStorage.GetServerConfiguration(configId);
                // The configuration is looked up by configId and sent as JSON. The interval is
                // sent in whole milliseconds rounded up, so 1500.2 ms is sent as 1501.
                message = await magHubService.MagnetoClient.SendMessageWithExpectedResponse<CreateNewSessionResultMessage>(token, new CreateNewSessionMessage
                {
                    SentinelID = ctx.colorInstance,
                    RequestUniqueID = ctx.RequestID,
                    MagnetoUniqueID = magHubService.MagnetoClient.MagnetoUniqueID,
                    ConfigID = configId,
                    ConfigJson = serverConfiguration.Serialize(),
                    GenericPacketType = StreamEventArgs.PublishGroup(DirectoryManager.aed, serverConfiguration.Engine.PingTypeID),
                    TargetDescription = nextAddress,
                    TraceInterval = (uint)Math.Ceiling(traceInterval.TotalMilliseconds),
                }, ctx.PublishGroup);
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException(ViewTree.PublishGroup(151812));
            }

            // On success, a Magneto collector is registered locally with the hub's target address,
            // hostname and IDs. On failure the hub's error message is placed into the thrown
            // exception.
            if (message.Successful)
            {
                OutlineOptions outline = new OutlineOptions();

                // IPAddress.Parse throws FormatException if the hub's target address is not a
                // valid IP. That exception is not caught here.
                outline.colorInstance = AddOutline(
                    nextAddress,
                    IPAddress.Parse(message.TargetIPAddress),
                    message.TargetHostname,
                    configId,
                    traceInterval,
                    message.SessionUniqueID.Replace(ViewTree.PublishGroup(91582), ""),
                    message.SessionID,
                    CollectorMode.Magneto,
                    magHubService.MagnetoClient.MagnetoUniqueID,
                    message.SentinelUniqueID,
                    ctx.colorInstance,
                    true);

                if (waitForFirstTrace)
                {
                    // Subscribes to the new session's trace event and completes on the first one;
                    // the event never ends, so the wait gives up after ten seconds, as the wait for
                    // the hub's reply does, and the handler is detached afterwards.
                    await Observable.FromEvent<ClientList, ITraceEventArgs>(outline.PublishGroup, outline.QuoteDrive).FirstOrDefaultAsync().Timeout(TimeSpan.FromSeconds(10), Observable.Return<ITraceEventArgs>(null));
                }

                // Returns the ID of the collector that AddOutline created.
                return outline.colorInstance.CollectorID;
            }
            else
                throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(151895), message.ErrorMessage));
        }
        /// <summary>
        /// Holds the new collector so that the add and remove handler delegates given to
        /// Observable.FromEvent can reach its TraceCompleteEvent.
        /// </summary>
        private sealed class OutlineOptions
        {
            public BitmapProvider colorInstance;

            internal void PublishGroup(ClientList colorInstance)
            {
                this.colorInstance.TraceCompleteEvent += colorInstance;
            }

            internal void QuoteDrive(ClientList colorInstance)
            {
                this.colorInstance.TraceCompleteEvent -= colorInstance;
            }
        }

        /// <summary>
        /// Carries the render parameters from MemoryDesigner to the background render in PageToken.
        /// </summary>
        private sealed class ViewTable
        {
            public BitmapProvider colorInstance;

            public string FreeModeText;

            public QueueResolver Owner;

            public int Level;

            public ServerProvider Range;
        }

        private sealed class PageToken
        {
            public MemoryStream colorInstance;

            public ViewTable State;

            /// <summary>
            /// Runs ProcessType.PublishGroup and writes into the stream. It also passes the
            /// collector, the free-mode text, platform and version details from treeNodeConverter,
            /// the level and the optional range.
            /// </summary>
            internal void PublishGroup()
            {
                ProcessType.PublishGroup(State.colorInstance, colorInstance, State.FreeModeText, State.Owner.treeNodeConverter.PP2Platform, State.Owner.treeNodeConverter.AboutInfo.Platform, State.Owner.treeNodeConverter.AboutInfo.FullVersion, State.Level, State.Range);
            }
        }
        /// <summary>
        /// Renders one collector's data into a byte array. In free mode the free-mode text is
        /// passed to the renderer; otherwise an empty string is passed. A range is passed only when
        /// the start date passes the ConfigResolver check.
        /// </summary>
        private async Task<byte[]> MemoryDesigner(int level,
            ILicense license,
            DateTime start,
            DateTime end,
            string collectorId)
        {
            ViewTable ctx = new ViewTable
            {
                Owner = this,
                Level = level,
                FreeModeText = treeNodeConverter.NavigateControl
            };

            // FreeModeText keeps treeNodeConverter's text only in free mode.
            if (!license.IsFreeMode())
            {
                ctx.FreeModeText = string.Empty;
            }

            ctx.Range = null;

            // When the check holds, both start and end are passed as ticks; otherwise Range stays
            // null.
            if (ConfigResolver.PublishGroup(start, default(DateTime)))
            {
                ctx.Range = new ServerProvider
                {
                    Start = start.Ticks,
                    End = end.Ticks
                };
            }

            BitmapProvider item = EnableReference(collectorId);
            ctx.colorInstance = item;

            byte[] bytes;

            try
            {
                // -1 and any level above rootNode are clamped to rootNode. For example, with
                // rootNode 3, both -1 and 7 become 3.
                if (ctx.Level == -1 || ctx.Level > rootNode)
                    ctx.Level = rootNode;

                PageToken nvj = new PageToken
                {
                    State = ctx,
                    colorInstance = new MemoryStream()
                };

                try
                {
                    // The render runs on the thread pool. The bytes are copied out before the
                    // inner finally disposes the stream.
                    await Task.Run(nvj.PublishGroup);

                    bytes = nvj.colorInstance.ToArray();

                    return bytes;
                }
                finally
                {
                    if (nvj.colorInstance != null)
                        nvj.colorInstance.Dispose();
                }
            }
            finally
            {
                // Runs whether or not the render throws. The collector's axj is cleared under its
                // own lock, then the collector is handed to toolboxStream.QuoteDrive. An exception
                // from EnableReference happens before this try block, so this cleanup does not run
                // in that case.
                lock (ctx.colorInstance.axj)
                {
                    ctx.colorInstance.axj.Clear();
                }

                toolboxStream.QuoteDrive(ctx.colorInstance);
            }
        }
        /// <summary>
        /// Both methods remove the same progress entry by LoaderID under the progressInfos lock.
        /// Removing a key that is absent does nothing.
        /// </summary>
        private sealed class OutlineHelper
        {
            public QueueResolver colorInstance;

            public ProgressInfo cwj;

            internal void PublishGroup()
            {
                lock (colorInstance.progressInfos)
                {
                    colorInstance.progressInfos.Remove(cwj.LoaderID);
                }
            }

            internal void QuoteDrive()
            {
                lock (colorInstance.progressInfos)
                {
                    colorInstance.progressInfos.Remove(cwj.LoaderID);
                }
            }
        }
        /// <summary>
        /// Waits ten seconds and then disposes the progress info through its RemotableBase type.
        /// FileDictionary below does the same thing.
        /// </summary>
        private sealed class ProcessTable
        {
            public ProgressInfo colorInstance;

            internal async Task PublishGroup()
            {
                await Task.Delay(TimeSpan.FromSeconds(10.0));
                ((RemotableBase)colorInstance).Dispose();
            }
        }
        private sealed class FileDictionary
        {
            public ProgressInfo colorInstance;

            internal async Task PublishGroup()
            {
                await Task.Delay(TimeSpan.FromSeconds(10.0));
                ((RemotableBase)colorInstance).Dispose();
            }
        }
        /// <summary>
        /// Passes the stored integer to storeSet.FindAssistant.
        /// </summary>
        private sealed class ActionFactory
        {
            public QueueResolver colorInstance;

            public int cwk;

            internal void PublishGroup()
            {
                this.colorInstance.storeSet.FindAssistant(this.cwk);
            }
        }
        private sealed class NodeInfo
        {
            public QueueResolver colorInstance;

            public string SessionId;

            internal string PublishGroup()
            {
                return colorInstance.DeleteSession(SessionId);
            }
        }
        /// <summary>
        /// Runs DeleteSession on the thread pool and returns its string result.
        /// </summary>
        private async Task<string> ConnectionConverter(string sessionId)
        {
            NodeInfo anm = new NodeInfo
            {
                colorInstance = this,
                SessionId = sessionId
            };

            return await Task.Run(anm.PublishGroup);
        }

        /// <summary>
        /// A predicate that matches collectors whose SessionID passes PathCollection.PublishGroup
        /// against the stored string.
        /// </summary>
        private sealed class PluginContext
        {
            public string colorInstance;

            internal bool PublishGroup(BitmapProvider colorInstance)
            {
                return PathCollection.PublishGroup(colorInstance.SessionID, this.colorInstance);
            }
        }
        /// <summary>
        /// Enables Magneto from the current license key and the given address, then returns a
        /// status message. A sentinel-client setup throws a config exception. That exception is
        /// caught below, raised as an event, and answered with the same message as a missing,
        /// unentitled or invalid license.
        /// </summary>
        private async Task<string> DeploymentSerializer(string address)
        {
            try
            {
                CloudServerSettings cyv = SettingStorage.GetServerSettings().CloudServerSettings;
                // If the GetCurrentLicense delegate is null, the license is treated as missing
                // instead of throwing.
                EditorManager cyw = GetCurrentLicense?.Invoke();

                if (cyv.IsSentinelClient)
                    throw new CloudConnectConfigException(ViewTree.PublishGroup(152002));

                if (cyw == null || !cyw.Entitled || !cyw.IsOK)
                    return ViewTree.PublishGroup(152168);

                // Only a true result from magHubService yields the success message. A false result
                // falls through to the failure message.
                if (await magHubService.EnableMagnetoFromLicense(cyw.LicenseKeyCode, address, treeNodeConverter.NavigateControl))
                    return ViewTree.PublishGroup(152346);

                return ViewTree.PublishGroup(152168);
            }
            catch (CloudConnectConfigException ex)
            {
                cloudConnectExceptionEvent?.Invoke(ex);
                return ViewTree.PublishGroup(152168);
            }
        }
    }
}
