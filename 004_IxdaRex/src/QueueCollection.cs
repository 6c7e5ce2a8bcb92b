/*
 * Migrates a user's choice of legacy settings sections into new server settings, client settings,
 * alerts and a workspace, and records what happened in a MigrationResult. NavigateControl is the
 * single entry point. It fills fresh ServerSettings and ClientSettings from the chosen options,
 * saves the server settings and then the client settings, and only after that creates alerts and
 * imports the workspace. The alert step keeps a list of new-alert and legacy-alert pairs, and the
 * workspace step later uses that list to attach hosts to alerts. CreateAlertAction and
 * ToStateTrigger turn each legacy alert event into an action, and WriteMigrationSummary writes
 * every note, unsupported entry and exception to a text file at the end.
 */
using CoreLib;
using MetaUI;
using Newtonsoft.Json.Linq;
using IxdaRex.WPF;
using IxdaRex.WPF.LegacyMigrations;
using static IxdaRex.WPF.LegacyMigrations.LegacySettingsPocos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Settings;

namespace IxdaRex
{
    public static class QueueCollection 
    {
        /// <summary>
        /// Full path of the summary text file, inside the local data folder chosen with
        /// SelectionType.Auto. It is rebuilt on each access, and WriteMigrationSummary overwrites
        /// it on each run.
        /// </summary>
        public static string PublishGroup => Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto), "MigrationSummary.txt");

        /// <summary>
        /// Runs each option found in options over the parsed legacy sections and returns the notes
        /// and exceptions it collected. Each option has its own try/catch, so a failure is recorded
        /// against that option and the other options still run. An option is added to
        /// MigrationOptionsPerformed only when its block finishes. The one exception is that
        /// summary writing at the end is not wrapped, so an IO error there escapes to the caller
        /// instead of producing a result.
        /// </summary>
        public static async Task<MigrationResult> NavigateControl(IEnumerable<MigrationOption> options, IEnumerable<ClientSet> sections)
        { 
            var result = new MigrationResult();

            MainWindow.Instance.DeleteFile();

            // Both settings objects start from their constructors' defaults. Nearly every legacy
            // value below is applied with ??, so a value missing from the legacy data keeps the
            // default.
            var serverSettings = new ServerSettings();
            var clientSettings = new ClientSettings();
            // Gates the client save further down: client settings are written only if the server
            // settings were saved and the calls after that save also succeeded.
            bool serverSaved = false;

            // This call is balanced by QuoteBookmark in the finally block below, so the pair runs
            // even when a step inside the try throws.
            ServerInvoker.Current.UncheckPane();
            try
            {
                if (options.Contains(MigrationOption.General))
                {
                    try
                    {
                        BookmarkFactory.PublishGroup<Internet>(sections);
                        // Unlike the WebServer, Email and History steps, each General subsection
                        // is null-checked, so a missing subsection leaves its client defaults
                        // untouched.
                        var graph = BookmarkFactory.PublishGroup<Graph>(sections);
                        if (graph != null)
                        {
                            clientSettings.General.ShowRoundTripTimeRow = graph.ShowRoundTripRow ?? clientSettings.General.ShowRoundTripTimeRow;
                            clientSettings.General.IncludeSettingsNameInTargetDesc = graph.ShowSettingsNameInDescription ?? clientSettings.General.IncludeSettingsNameInTargetDesc;
                        }

                        var summary = BookmarkFactory.PublishGroup<Summary>(sections);
                        if (summary != null)
                        {
                            clientSettings.General.AutoShowTimelineGraphsForTargetsOnSummary = summary.AutoShowTimeGraphs ?? clientSettings.General.AutoShowTimelineGraphsForTargetsOnSummary;
                        }

                        var position = BookmarkFactory.PublishGroup<Position>(sections);
                        if (position != null)
                        {
                            clientSettings.General.MinimizeWhenWindowClosed = position.MinimizeInsteadOfClose ?? clientSettings.General.MinimizeWhenWindowClosed;
                            if (position.SplashTimer != null)
                            {
                                int splashTimer = position.SplashTimer.Value;
                                // Any positive timer is kept as it is, and zero or a negative
                                // value becomes -1. For example, 5 stays 5 while 0 and -3 both
                                // become -1. A null SplashTimer leaves ShowWelcomeScreen at its
                                // default.
                                clientSettings.General.ShowWelcomeScreen = splashTimer > 0 ? splashTimer : -1;
                            }
                            clientSettings.General.IconInToolTray = position.UseToolTray ?? clientSettings.General.IconInToolTray;
                        }

                        result.AddMigrationNote(MigrationOption.General, MigrationNoteType.Info, "General settings migrated successfully.");
                        result.MigrationOptionsPerformed.Add(MigrationOption.General);
                    }
                    catch (Exception ex)
                    {
                        result.AddMigrationException(MigrationOption.General, ex);
                    }
                }

                if (options.Contains(MigrationOption.WebServer))
                {
                    try
                    {
                        var httpServer = BookmarkFactory.PublishGroup<HTTPServer>(sections);
                        // httpServer is not null-checked. If the HTTPServer section is absent, the
                        // dereference throws, the catch records an exception for WebServer, and
                        // the server keeps its default web settings.
                        serverSettings.WebServerSettings.ServerEnabled = httpServer.Enabled ?? serverSettings.WebServerSettings.ServerEnabled;
                        serverSettings.WebServerSettings.Username = httpServer.UserName ?? serverSettings.WebServerSettings.Username;
                        serverSettings.WebServerSettings.Password = httpServer.Password ?? serverSettings.WebServerSettings.Password;
                        serverSettings.WebServerSettings.Port = httpServer.Port ?? serverSettings.WebServerSettings.Port;

                        result.AddMigrationNote(MigrationOption.WebServer, MigrationNoteType.Info, "Web Server settings migrated successfully.");
                        result.MigrationOptionsPerformed.Add(MigrationOption.WebServer);
                    }
                    catch (Exception ex)
                    {
                        result.AddMigrationException(MigrationOption.WebServer, ex);
                    }
                }

                if (options.Contains(MigrationOption.Email))
                {
                    try
                    {
                        // As with the web server, a missing EMail section throws on first use and
                        // is recorded as an exception for Email. Fields that were already assigned
                        // stay on serverSettings.
                        var email = BookmarkFactory.PublishGroup<EMail>(sections);
                        serverSettings.EmailSettings.UseSmtpAuth = email.AuthenticateSMTP ?? serverSettings.EmailSettings.UseSmtpAuth;
                        serverSettings.EmailSettings.ReturnAddress = email.ReturnAddress ?? serverSettings.EmailSettings.ReturnAddress;
                        serverSettings.EmailSettings.SmtpServer = email.SMTPServer ?? serverSettings.EmailSettings.SmtpServer;
                        serverSettings.EmailSettings.SmtpServerUsername = email.SMTPUsername ?? serverSettings.EmailSettings.SmtpServerUsername;
                        serverSettings.EmailSettings.SmtpServerPassword = email.SMTPPassword ?? serverSettings.EmailSettings.SmtpServerPassword;
                        serverSettings.EmailSettings.UseStartTls = email.UseSTARTTLSIfAvailable ?? serverSettings.EmailSettings.UseStartTls;

                        result.AddMigrationNote(MigrationOption.Email, MigrationNoteType.Info, "EMail settings migrated successfully.");
                        result.MigrationOptionsPerformed.Add(MigrationOption.Email);
                    }
                    catch (Exception ex)
                    {
                        result.AddMigrationException(MigrationOption.Email, ex);
                    }
                }

                if (options.Contains(MigrationOption.TargetHistory))
                {
                    try
                    {
                        var history = BookmarkFactory.PublishGroup<History>(sections);
                        // The existing history is cleared before the legacy items are added, so it
                        // is replaced and not merged. If AddRange throws, the list is left empty.
                        // The two calls that follow run only after the list has been refilled.
                        ServerInvoker.EphemeralSettings.TargetHistory.Clear();
                        ServerInvoker.EphemeralSettings.TargetHistory.AddRange(history.Items);
                        ServerInvoker.EphemeralSettings.QuoteDrive();
                        MainWindow.Instance.TargetHistoryItemList.PublishGroup();

                        result.AddMigrationNote(MigrationOption.TargetHistory, MigrationNoteType.Info, "Target History migrated successfully.");
                        result.MigrationOptionsPerformed.Add(MigrationOption.TargetHistory);
                    }
                    catch (Exception ex)
                    {
                        result.AddMigrationException(MigrationOption.TargetHistory, ex);
                    }
                }

                if (options.Contains(MigrationOption.NamedConfigs))
                {
                    try
                    {
                        // Every NamedConfiguration section becomes one server configuration plus
                        // one client configuration. The inner try lets one bad section fail
                        // without stopping the rest. The option is still marked as performed even
                        // when some of the sections failed.
                        foreach (var legacyConfig in sections.OfType<NamedConfiguration>())
                        {
                            try
                            {
                                var serverConfig = new ServerConfiguration();
                                // Both configurations are added to their lists before any fields
                                // are set. A section that throws partway is therefore still kept,
                                // holding whatever fields were set before the throw.
                                serverSettings.Configurations.Add(serverConfig);

                                // The client configuration is built from the server
                                // configuration's Shared part, so it has to be created after
                                // serverConfig.
                                var clientConfig = new ClientConfiguration(MethodQueueSymbolDictionary.PublishGroup(serverConfig.Shared));
                                clientSettings.Configurations.Add(clientConfig);

                                // The ID is derived from the legacy name through FindXmlFile. The
                                // workspace step applies the same call to each target's Config
                                // name, so a target and a configuration end up with the same ID
                                // when their names are equal. The client ID copies the server ID
                                // so the two configurations stay paired.
                                serverConfig.ID = global::Utils.PcitureScopeSymbolDictionary.FindXmlFile(legacyConfig.Name).ToString();
                                clientConfig.ID = serverConfig.ID;
                                serverConfig.Name = legacyConfig.Name;
                                clientConfig.Name = legacyConfig.Name;
                                serverConfig.Shared.Description = legacyConfig.Description;
                                // Legacy delays and timeouts are in milliseconds. For example, an
                                // InterHopDelay of 250 becomes a TimeSpan of 0.25 seconds. A null
                                // value leaves the engine default in place.
                                if (legacyConfig.InterHopDelay != null) serverConfig.Engine.InterHopDelay = TimeSpan.FromMilliseconds(legacyConfig.InterHopDelay.Value);
                                if (legacyConfig.TimeoutTime != null) serverConfig.Engine.Timeout = TimeSpan.FromMilliseconds(legacyConfig.TimeoutTime.Value);
                                serverConfig.Engine.PacketSize = legacyConfig.PacketSize ?? serverConfig.Engine.PacketSize;

                                if (legacyConfig.PacketType != null)
                                {
                                    // Raw sockets and TCP each set a fixed ping type ID, and TCP
                                    // also copies the target port into the packet generation
                                    // settings when a port is given. UDP sets its ID only when
                                    // UDPPacketStyle is null. Any other PacketType leaves the
                                    // engine's ping type as constructed. A null PacketType gets a
                                    // separate fixed ID in the else branch.
                                    switch (legacyConfig.PacketType.Value)
                                    {
                                        case PacketType.ptRawSockets: serverConfig.Engine.PingTypeID = MemoryConverter.PublishGroup(7303); break;
                                        case PacketType.ptTCP: serverConfig.Engine.PingTypeID = MemoryConverter.PublishGroup(7429); if (legacyConfig.TCPTargetPort != null) OptionsLayoutSymbolDictionary.PublishGroup(serverConfig.Engine.PacketGenSettings).TCPPort = (UInt16)legacyConfig.TCPTargetPort.Value; break;
                                        case PacketType.ptUDP: if (legacyConfig.UDPPacketStyle == null) serverConfig.Engine.PingTypeID = MemoryConverter.PublishGroup(7385); break;
                                        default: break;
                                    }
                                }
                                else
                                    serverConfig.Engine.PingTypeID = MemoryConverter.PublishGroup(7209);

                                // The legacy setting is a "don't fragment" flag, so it is
                                // inverted. For example, true becomes AllowPacketFragmentation =
                                // false.
                                if (legacyConfig.SetDontFragmentFlag != null) serverConfig.Engine.AllowPacketFragmentation = !legacyConfig.SetDontFragmentFlag.Value;
                                serverConfig.Engine.TosDSCPHeaderByte = legacyConfig.ToSByte ?? serverConfig.Engine.TosDSCPHeaderByte;
                                // A cargo type of 1 selects File and 2 selects String. Any other
                                // number leaves AdvCargo unchanged, although the cargo string and
                                // file path below are still copied when they are present.
                                if (legacyConfig.PacketCargoType != null)
                                {
                                    if (legacyConfig.PacketCargoType == 1) serverConfig.Engine.AdvCargo = Seldevel.Controller.AdvancedCargo.File;
                                    else if (legacyConfig.PacketCargoType == 2) serverConfig.Engine.AdvCargo = Seldevel.Controller.AdvancedCargo.String;
                                }
                                serverConfig.Engine.AdvCargoValue = legacyConfig.PacketCargoString ?? serverConfig.Engine.AdvCargoValue;
                                serverConfig.Engine.AdvCargoFilePath = legacyConfig.PacketCargoFile ?? serverConfig.Engine.AdvCargoFilePath;
                                clientConfig.Shared.LatencyLevelWarn = legacyConfig.WarningSpeed ?? clientConfig.DisplaySettings.LatencyLevelWarn;
                                clientConfig.Shared.LatencyLevelCritical = legacyConfig.BadSpeed ?? clientConfig.DisplaySettings.LatencyLevelCritical;
                                clientConfig.DisplaySettings.DrawLineToShowMinMaxRange = legacyConfig.GraphMinMaxRange ?? clientConfig.DisplaySettings.DrawLineToShowMinMaxRange;
                                clientConfig.DisplaySettings.LostPacketPc = legacyConfig.PacketLossGraphScale ?? clientConfig.DisplaySettings.LostPacketPc;
                                // A legacy graph scale of 0 maps to -1, and any other value is
                                // used as it is. For example, 0 becomes -1 and 500 stays 500.
                                if (legacyConfig.GraphScale != null) { var graphScale = legacyConfig.GraphScale.Value; clientConfig.DisplaySettings.ScaleSampleTimesMS = graphScale == 0 ? -1 : graphScale; }
                                clientConfig.DisplaySettings.ShowJitterGraphs = legacyConfig.GraphJitter ?? clientConfig.DisplaySettings.ShowJitterGraphs;
                                clientConfig.DisplaySettings.JitterGraphHeight = legacyConfig.JitterGraphSize ?? clientConfig.DisplaySettings.JitterGraphHeight;
                                clientConfig.DisplaySettings.ScaleJitterMS = legacyConfig.JitterScale ?? clientConfig.DisplaySettings.ScaleJitterMS;
                                clientConfig.DisplaySettings.JitterHideHeight = legacyConfig.MinGraphSizeForJitter ?? clientConfig.DisplaySettings.JitterHideHeight;
                                clientConfig.DisplaySettings.JitterGraphTargetLine = legacyConfig.JitterTarget ?? clientConfig.DisplaySettings.JitterGraphTargetLine;
                                result.AddMigrationNote(MigrationOption.NamedConfigs, MigrationNoteType.Info, string.Concat("Named configuration '", legacyConfig.Name, "' successfully migrated."));
                            }
                            catch (Exception ex)
                            {
                                result.AddMigrationException(MigrationOption.NamedConfigs, ex);
                                result.AddMigrationNote(MigrationOption.NamedConfigs, MigrationNoteType.Warning, string.Concat("Failed to migrate named configuration '", legacyConfig.Name, "'.  Please review the error message for more details."));
                            }
                        }
                        result.MigrationOptionsPerformed.Add(MigrationOption.NamedConfigs);
                    }
                    catch (Exception ex)
                    {
                        result.AddMigrationException(MigrationOption.NamedConfigs, ex);
                    }
                }

                // This block runs whether or not NamedConfigs was chosen or succeeded. If no
                // configurations were migrated, a configuration built by MainWindow.Settings is
                // added and made the default. Otherwise the first migrated configuration becomes
                // the default.
                try
                {
                    if (serverSettings.Configurations.Count == 0)
                    {
                        var defaultConfig = MainWindow.Settings.CreateServerConfiguration();
                        serverSettings.Configurations.Add(defaultConfig);
                        serverSettings.DefaultConfigID = defaultConfig.ID;
                    }
                    else
                    {
                        serverSettings.DefaultConfigID = serverSettings.Configurations.First().ID;
                    }

                    // The server settings are wrapped in MetaSettings and handed to the ping
                    // server. serverSaved is set only once that save returns.
                    var serverMeta = new MetaSettings(serverSettings);
                    MainWindow.Instance.PingServer.SaveMetaSettings(serverMeta);
                    serverSaved = true;
                    MainWindow.Instance.RebuildSymbol(StubSymbolDictionary.colorInstance);

                    result.AddMigrationNote(MigrationOption.Generic, MigrationNoteType.Info, "Migrated global settings into the server successfully.");
                }
                catch (Exception ex)
                {
                    // This also resets serverSaved when the save itself worked but RebuildSymbol
                    // or the note after it threw. In that case the client settings are not saved
                    // either.
                    serverSaved = false;
                    result.AddMigrationException(MigrationOption.Generic, ex);
                    result.AddMigrationNote(MigrationOption.Generic, MigrationNoteType.Warning, "Failed to migrate global settings into the server.");
                }
            }
            finally
            {
                ServerInvoker.Current.QuoteBookmark();
            }

            // Client settings are written only after a successful server save. This step and the
            // alert and workspace steps below sit outside the try/finally, so they run after
            // QuoteBookmark.
            if (serverSaved)
            {
                try
                {
                    MainWindow.Settings.SaveClientSettings(clientSettings);
                    result.AddMigrationNote(MigrationOption.Generic, MigrationNoteType.Info, "Migrated global settings into the client successfully.");
                }
                catch (Exception ex)
                {
                    result.AddMigrationException(MigrationOption.Generic, ex);
                    result.AddMigrationNote(MigrationOption.Generic, MigrationNoteType.Warning, "Failed to migrate global settings into the client.");
                }
            }

            // alertPairs is replaced with a fresh list only when Alerts is chosen. It is read only
            // by the workspace step, and only when Alerts is also chosen, so the initial value
            // from EditorInfoSymbolDictionary is never read.
            List<Tuple<Alert, LegacyAlertSettings.Alert>> alertPairs = EditorInfoSymbolDictionary.colorInstance;

            if (options.Contains(MigrationOption.Alerts))
            {
                try
                {
                    var legacyAlerts = sections.OfType<LegacyAlertSettings.AlertWithLatencyCondition>();

                    // Each pair links a new Alert to the legacy alert it came from. The workspace
                    // step looks up a pair by the legacy Number to find the new AlertID.
                    alertPairs = new List<Tuple<Alert, LegacyAlertSettings.Alert>>();
                    foreach (var legacyAlert in legacyAlerts)
                    {
                        try
                        {
                            var condition = new LatencySampleCountCondition();
                            // The condition's type and name are taken from its own TypeID and
                            // TypeName. The three numbers copied next come straight from the
                            // legacy alert, with AlertSpeed cast to float.
                            condition.ConditionType = condition.TypeID;
                            condition.Name = condition.TypeName;
                            condition.SamplesToExamine = legacyAlert.TraceCount;
                            condition.SamplesOver = legacyAlert.BadTraceCount;
                            condition.OverMS = (float)legacyAlert.AlertSpeed;

                            var alert = new Alert { Condition = condition, Actions = new List<AlertAction>(), Name = legacyAlert.Name };
                            // The pair is added before the alert is saved. An alert whose save or
                            // mask assignment throws later still stays in alertPairs, with
                            // whatever AlertID it held at that point.
                            alertPairs.Add(Tuple.Create<Alert, LegacyAlertSettings.Alert>(alert, legacyAlert));       //keep for later!

                            foreach (var legacyEvent in legacyAlert.Events.OfType<LegacyAlertSettings.EventSupported>())
                            {
                                try
                                {
                                    // CreateAlertAction returns null for event types it does not
                                    // handle. Those events are skipped without a note. An
                                    // exception here drops only that one action, and the alert is
                                    // still saved with the actions that remain.
                                    var action = CreateAlertAction(legacyEvent, result);
                                    if (action != null)
                                    {
                                        alert.Actions.Add(action);
                                        result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Info, string.Concat("Alert action '", alert.Name, "' successfully added '", action.Name, "'."));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    result.AddMigrationException(MigrationOption.Alerts, ex);
                                    result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Failed to add alert action '", legacyEvent.EventTypeName, "'.  Please review the error message for more details."));
                                }
                            }

                            var alertMeta = new MetaSettings(alert);
                            // The alert is saved by running the AlertEditor page through the
                            // screen service. The returned HTML is parsed as a JSON object to read
                            // AlertID. If the text does not parse, the per-alert catch records the
                            // failure.
                            var formContext = new FormContext { Page = "IxdaRex/AlertEditor", EditableSettings = alertMeta };

                            var response = JObject.Parse(MainWindow.Instance.ScreenService.DoAction(formContext).HTML);
                            // When the AlertID conversion yields null, -1 is used. The mask calls
                            // below then run with that -1.
                            alert.AlertID = PackageStackSymbolDictionary.PublishGroup(response["AlertID"]) ?? -1;
                            foreach (var mask in legacyAlert.GlobalMaskAssociations)
                            {
                                // Each global mask is attached with a fixed 0 as the second
                                // argument. An empty or null return string counts as a failure and
                                // gets a warning, and any other string counts as success and is
                                // quoted in the note.
                                var maskResult = MainWindow.Instance.AlertSystem.AddMaskToAlert(alert.AlertID, 0, mask);
                                if (!string.IsNullOrEmpty(maskResult))
                                    result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Info, string.Concat("Mask '", mask, "' successfully assigned to '", legacyAlert.Name, "' (", maskResult, ")."));
                                else
                                    result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Failed to assign '", mask, "' mask to '", legacyAlert.Name, "'.  Please review the error message for more details."));
                            }
                            result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Info, string.Concat("Alert '", alert.Name, "' was migrated successfully."));
                        }
                        catch (Exception ex)
                        {
                            result.AddMigrationException(MigrationOption.Alerts, ex);
                            result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Failed to migrate alert '", legacyAlert.Name, "'.  Please review the error message for more details."));
                        }
                    }
                    result.MigrationOptionsPerformed.Add(MigrationOption.Alerts);
                }
                catch (Exception ex)
                {
                    result.AddMigrationException(MigrationOption.Alerts, ex);
                }
            }

            if (options.Contains(MigrationOption.Workspace))
            {
                try
                {
                    // The workspace content is read from CurrentWorkspace before
                    // ImportWorkspaceAsync runs. If SaveDataWithWorkspace is null,
                    // GetValueOrDefault passes false. A missing Workspace section throws here and
                    // is recorded as an exception for Workspace.
                    var workspace = BookmarkFactory.PublishGroup<Workspace>(sections);
                    var workspacePath = workspace.CurrentWorkspace;
                    var workspaceContent = ComponentList.PublishGroup(global::Utils.MenuItemCollectionSymbolDictionary.PublishGroup(workspacePath));
                    await MainWindow.Instance.ImportWorkspaceAsync(workspace.CurrentWorkspace, workspace.SaveDataWithWorkspace.GetValueOrDefault());

                    result.AddMigrationNote(MigrationOption.Workspace, MigrationNoteType.Info, string.Concat("Workspace '", workspace.CurrentWorkspace, "' was migrated loaded successfully."));

                    // Runs only when configurations were also migrated. Each target's Config name
                    // is turned into an ID with the same FindXmlFile call used for configurations.
                    // The collector for the target's session is switched to that configuration
                    // only when the ID matches one in serverSettings, and each other case adds a
                    // warning.
                    if (options.Contains(MigrationOption.NamedConfigs))
                    {
                        foreach (var target in workspaceContent.Targets)
                        {
                            var sessionId = target.PublishGroup();
                            var configId = global::Utils.PcitureScopeSymbolDictionary.FindXmlFile(target.Config).ToString();
                            if (serverSettings.Configurations.Any(config => config.ID == configId))
                            {
                                //boot the collector with the new settings
                                string collectorId = MainWindow.Instance.PingServer.GetCollectorIDBySessionID(sessionId);
                                var collector = MainWindow.Instance.PingServer.GetCollectorByID(collectorId);
                                if (collector != null)
                                    collector.SetConfiguration(configId);
                                else
                                    result.AddMigrationNote(MigrationOption.Workspace, MigrationNoteType.Warning, string.Format("Warning: Policy was not booted for target '{0}' (collector failed new configuration request).", target.TargetName));
                            }
                            else
                                result.AddMigrationNote(MigrationOption.Workspace, MigrationNoteType.Warning, string.Format("Warning: Policy was not booted for target '{0}' (settings not matching).", target.TargetName));
                        }
                    }

                    // Needs both this workspace and the alertPairs built by the Alerts step. A
                    // target with no target-specific alerts is skipped, and null is treated as
                    // empty text. One try covers each target, so a parse error in one entry
                    // abandons the rest of that target but not the other targets.
                    if (options.Contains(MigrationOption.Alerts))
                    {
                        foreach (var target in workspaceContent.Targets)
                        {
                            try
                            {
                                string[] targetAlerts = DeviceProvider.SearchBookmark(target.TargetSpecificAlerts ?? "");
                                if (targetAlerts.Length == 0) continue;

                                string sessionId = target.PublishGroup();
                                string collectorId = MainWindow.Instance.PingServer.GetCollectorIDBySessionID(sessionId);
                                var collector = MainWindow.Instance.PingServer.GetCollectorByID(collectorId);
                                if (collector == null)
                                {
                                    result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Warning: Failed to assigned target alerts to target '", target.TargetName, "' (failed to obtain collector by session ID).  Please ensure you have collector information in the target history."));
                                    continue;
                                }

                                foreach (var targetAlert in targetAlerts)
                                {
                                    // Each entry has the form address=indexes, with the indexes
                                    // separated by commas. For example, an entry ending in "=1,3"
                                    // gives indexes 1 and 3. Bad address text, a missing '=' or a
                                    // non-numeric index throws into the per-target catch.
                                    var parts = targetAlert.Split('=');
                                    var address = IPAddress.Parse(parts[0]);
                                    int hostId = collector.FindHostByIP(address);
                                    // FindHostByIP returns -1 when the collector has no host with
                                    // that address. That entry is then skipped with a warning.
                                    if (hostId == -1)
                                    {
                                        result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Format("Warning: Failed to obtain target ID by IP '{0}' ({1}).  Please ensure the correct IP address is assigned.", target.TargetName, address));
                                        continue;
                                    }

                                    var alertIndexList = parts[1];
                                    // Select is lazy, so each index is parsed as the loop reaches
                                    // it. An index that fails to parse throws after the earlier
                                    // indexes in the same entry have already been assigned.
                                    var alertIndexes = alertIndexList.Split(',').Select(int.Parse);
                                    foreach (var alertIndex in alertIndexes)
                                    {
                                        // Looks up the legacy alert by its Number and takes the
                                        // first match. The host is then added to the new AlertID
                                        // for this session.
                                        var alertPair = alertPairs.FirstOrDefault(pair => pair.Item2.Number == alertIndex);
                                        if (alertPair != null)
                                        {
                                            MainWindow.Instance.AlertSystem.AddHostToAlert(alertPair.Item1.AlertID, sessionId, hostId);
                                        }
                                        else
                                        {
                                            result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Format("Warning: Failed to assigned '{0}' to target '{1}' (failed to match target '{2}' alert index to alert).  Please ensure the correct IP address is assigned.", target.TargetName, address, alertIndex));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                result.AddMigrationException(MigrationOption.Alerts, ex);
                                result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Failed to assign target alerts to target '", target.TargetName, "'.  Please review the error message for more details."));
                            }
                        }
                    }

                    result.MigrationOptionsPerformed.Add(MigrationOption.Workspace);
                }
                catch (Exception ex)
                {
                    result.AddMigrationException(MigrationOption.Workspace, ex);
                }
            }

            // The summary is written after every option has run, including when all of them
            // failed.
            WriteMigrationSummary(result, sections);
            return result;
        }

        /// <summary>
        /// Builds a three-part text report: every note grouped by option, then each section's
        /// entries that are NotSupported and not Ignored, then each exception with its option key.
        /// The exception part is left out when there are none. Only exception messages are written,
        /// with no stack traces.
        /// </summary>
        static void WriteMigrationSummary(MigrationResult result, IEnumerable<ClientSet> sections)
        {
            StringBuilder summary = new StringBuilder();
            summary.Append("Migration Options:");
            summary.AppendLine();

            foreach (var notes in result.MigrationNotes)
            {
                foreach (var note in notes.Value)
                {
                    // Each line has the form "Option: NoteType: Message", in the order that
                    // MigrationNotes lists its keys and each key's notes.
                    summary.AppendLine(string.Format("{0}: {1}: {2}", notes.Key, note.NoteType, note.Message));
                }
            }

            summary.AppendLine();
            summary.AppendLine();

            summary.Append("Migration Status:");
            summary.AppendLine();
            foreach (var section in sections)
            {
                // For each section, lists only entries at level ConnectionContext.NotSupported
                // that are not Ignored. An UnknownSection is labelled by its SectionName and any
                // other section by its type name.
                foreach (var item in section.PublishGroup.Where(entry => entry.Level == ConnectionContext.NotSupported && !entry.Ignored))
                {
                    summary.AppendLine(string.Concat(
                        "\t",
                        (section as UnknownSection)?.SectionName ?? section.GetType().Name,
                        ": '",
                        item.Name,
                        "'",
                        !string.IsNullOrEmpty(item.Description) ? string.Concat(" (", item.Description, ")") : ""));
                }
            }

            summary.AppendLine();
            summary.AppendLine();

            if (result.MigrationExceptions.Any())
            {
                summary.AppendLine("Migration Exceptions Encountered:");
                foreach (var exceptions in result.MigrationExceptions)
                    foreach (var ex in exceptions.Value)
                    {
                        summary.AppendLine(string.Format("Migration Option: {0}", exceptions.Key));
                        summary.AppendLine(ex.Message);
                        summary.AppendLine();
                    }
            }

            // WriteAllText replaces any earlier summary. This call is not inside a try, so an IO
            // error propagates out of NavigateControl.
            File.WriteAllText(PublishGroup, summary.ToString());
        }

        /// <summary>
        /// Maps the three named legacy notification types to their triggers. Every other value,
        /// including any value not listed here, falls to EachTimeAlertConditionsFail.
        /// </summary>
        static ConditionStateTrigger ToStateTrigger(LegacyAlertSettings.NotificationType notificationType)
        {
            switch (notificationType)
            {
                case LegacyAlertSettings.NotificationType.ntNotifyEachGood: return ConditionStateTrigger.EachTimeAlertConditionsPass;
                case LegacyAlertSettings.NotificationType.ntNotifyFirstEvent: return ConditionStateTrigger.WhenAlertConditionsStart;
                case LegacyAlertSettings.NotificationType.ntNotifyWhenGood: return ConditionStateTrigger.WhenAlertConditionsEnd;
                default: return ConditionStateTrigger.EachTimeAlertConditionsFail;
            }
        }

        /// <summary>
        /// Builds one server-side action for each supported legacy event type and returns null for
        /// any other type. Every branch sets the trigger and sets ActionType and Name from the
        /// action's own TypeID and TypeName through the AlertAction cast. Text fields pass through
        /// DeviceProvider.FindAssistant or CloseComponent before they are stored.
        /// </summary>
        static AlertAction CreateAlertAction(LegacyAlertSettings.EventSupported legacyEvent, MigrationResult result)
        {
            if (legacyEvent is LegacyAlertSettings.EventRestCall restEvent)
            {
                var restCall = new WebRestCall();
                restCall.StateTrigger = ToStateTrigger(restEvent.NotificationType);
                ((AlertAction)restCall).ActionType = ((AlertAction)restCall).TypeID;
                ((AlertAction)restCall).Name = ((AlertAction)restCall).TypeName;
                restCall.DiscardDuplicateFailures = restEvent.DiscardDuplicateFailures;
                // The REST body and address go through FindAssistant. The method, retry time and
                // duplicate-failure flag are copied as they are.
                restCall.Body = DeviceProvider.FindAssistant(restEvent.RESTBody);
                restCall.RestAddress = DeviceProvider.FindAssistant(restEvent.RESTAddress);
                restCall.RestMethod = restEvent.RESTMethod;
                restCall.RetrySeconds = restEvent.RESTRetryTime;

                return restCall;
            }
            else if (legacyEvent is LegacyAlertSettings.EventLogToFile)
            {
                var logEvent = (LegacyAlertSettings.EventLogToFile)legacyEvent;

                var logToFile = new LogToFile();
                logToFile.StateTrigger = ToStateTrigger(logEvent.NotificationType);
                ((AlertAction)logToFile).ActionType = ((AlertAction)logToFile).TypeID;
                ((AlertAction)logToFile).Name = ((AlertAction)logToFile).TypeName;
                string logFile = logEvent.LogFileNameMask;
                // A relative log file name is resolved under the same local data folder that holds
                // the summary. For example, a bare file name ends up directly in that folder.
                if (!Path.IsPathRooted(logFile))
                    logFile = Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto), logFile);

                logToFile.LogFile = DeviceProvider.FindAssistant(logFile);
                // This warning is added every time a log event is converted, even though the
                // action itself is still returned and added to the alert.
                result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, string.Concat("Cannot migrate log file '", logEvent.LogFileNameMask, "' since it was only ever used from the client."));

                return logToFile;
            }
            else if (legacyEvent is LegacyAlertSettings.EventPlaySound)
            {
                var soundEvent = (LegacyAlertSettings.EventPlaySound)legacyEvent;

                PlaySound playSound = new PlaySound();
                playSound.StateTrigger = ToStateTrigger(soundEvent.NotificationType);
                ((AlertAction)playSound).ActionType = ((AlertAction)playSound).TypeID;
                ((AlertAction)playSound).Name = ((AlertAction)playSound).TypeName;

                // A sound path that starts with ActivityTable.NavigateControl is reduced to its
                // file name alone. Otherwise a path is kept only if the file exists now. A missing
                // file adds a warning and leaves SoundFile unset, but the action is still
                // returned. A null SoundFile throws, and the caller records that as a failed
                // action.
                if (soundEvent.SoundFile.StartsWith(ActivityTable.NavigateControl))         //if distributed file, just grab filename
                {
                    playSound.SoundFile = Path.GetFileName(soundEvent.SoundFile);
                }
                else if (File.Exists(soundEvent.SoundFile))                             //local file exists
                {
                    playSound.SoundFile = soundEvent.SoundFile;
                }
                else
                {
                    result.AddMigrationNote(MigrationOption.Alerts, MigrationNoteType.Warning, "Cannot migrate custom sound file since it does not exist anymore on disk.");
                }

                return playSound;
            }
            else if (legacyEvent is LegacyAlertSettings.EventSendEmail)
            {
                var emailEvent = (LegacyAlertSettings.EventSendEmail)legacyEvent;

                var sendEmail = new SendEmail();
                sendEmail.StateTrigger = ToStateTrigger(emailEvent.NotificationType);
                ((AlertAction)sendEmail).ActionType = ((AlertAction)sendEmail).TypeID;
                ((AlertAction)sendEmail).Name = ((AlertAction)sendEmail).TypeName;
                sendEmail.SendEmailTo = emailEvent.EMailAddress;
                // The subject goes through FindAssistant, while both the HTML body and the text
                // body go through CloseComponent.
                sendEmail.EmailSubjectTemplate = DeviceProvider.FindAssistant(emailEvent.EMailSubject);
                sendEmail.EmailBodyTemplate = DeviceProvider.CloseComponent(emailEvent.EMailHTML);
                sendEmail.EmailTextBodyTemplate = DeviceProvider.CloseComponent(emailEvent.EMailBody);

                return sendEmail;
            }
            else if (legacyEvent is LegacyAlertSettings.EventTrayNotification)
            {
                var trayEvent = (LegacyAlertSettings.EventTrayNotification)legacyEvent;

                var trayNotification = new TrayNotification();
                trayNotification.StateTrigger = ToStateTrigger(trayEvent.NotificationType);
                ((AlertAction)trayNotification).ActionType = ((AlertAction)trayNotification).TypeID;
                ((AlertAction)trayNotification).Name = ((AlertAction)trayNotification).TypeName;
                // The tray icon change and popup flags are copied directly, and the popup text
                // goes through FindAssistant.
                trayNotification.ChangeIconRed = trayEvent.ChangeTray;
                trayNotification.ShouldPopupMessage = trayEvent.TrayPopup;
                trayNotification.PopupMessageTemplate = DeviceProvider.FindAssistant(trayEvent.PopupText);

                return trayNotification;
            }
            else
                return null;
        }
    }
}
