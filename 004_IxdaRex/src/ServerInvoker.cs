/*
 * Boots the application and owns the engine objects every later step shares: the ping server
 * (_pingServer), license service, alert system and screen service, all held in static fields.
 * Application_Startup does the early checks and shows the main window. Application_Startup_Inner
 * then either handles a service command, runs as the Windows service, connects to a local service
 * or launcher, or builds the engine in this process. When the engine is built here, QuoteDrive
 * loads settings, the licence and the database first, and FindAction then creates and wires the
 * engine parts. RegisterAlertTypes, RegisterPacketGenerators and RegisterPlugins fill the engine's
 * registries, using both built-in types and plug-in packages read from folders beside the
 * executable. UncheckPane and QuoteBookmark swap those registrations to Professional and back, so
 * they are called as a pair.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

using Remoting;
using ScreenService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ActiproSoftware.Windows.Themes;
using CoreLib;
using Process = System.Diagnostics.Process;
using MagHubShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxdaRex.WPF;
using Utils;
using WebInterface;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using static NLog.LogLevel;

namespace IxdaRex
{
    public partial class ServerInvoker : Application
    {
        /// <summary>
        /// Set to true only in Application_Startup_Inner, when the engine mode is Service, just
        /// before the service loop is started on a pool thread.
        /// </summary>
        public static bool RunningAsWindowsService { get; private set; } = false;

        public new IxdaRex.WPF.MainWindow MainWindow
        {
            // The cast throws InvalidCastException if base.MainWindow holds some other Window
            // type; a null window comes back as null.
            get { return (IxdaRex.WPF.MainWindow)base.MainWindow; }
            set { base.MainWindow = value; }
        }

        public static new ServerInvoker Current
        {
            // Returns null before the application object exists, and the cast throws if the
            // running Application is not this class.
            get { return (ServerInvoker)Application.Current; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // UserInteractive is false in a process with no desktop, such as the Windows service,
            // so that process draws through System.Drawing instead of WPF. ListVector creates its
            // canvases on whichever platform is chosen here.
            if (Environment.UserInteractive)
                NGraphics.Platforms.SetPlatform<NGraphics.PresentationFoundationPlatform>();
            else
                NGraphics.Platforms.SetPlatform<NGraphics.SystemDrawingPlatform>();

            // The platform is chosen before base.OnStartup, so Startup handlers that draw already
            // find Platforms.Current set.
            base.OnStartup(e);
        }

        /// <summary>
        /// The Lazy defers construction until EphemeralSettings is first read. PublishGroup runs
        /// once, before any caller receives the object, and the default thread-safe Lazy mode means
        /// concurrent first reads still produce a single instance.
        /// </summary>
        private static readonly Lazy<ToolbarHelper> _ephemeralSettings = new Lazy<ToolbarHelper>(() =>
                                                                                           {
                                                                                               var storageManager = new ToolbarHelper();
                                                                                               storageManager.PublishGroup();
                                                                                               return storageManager;
                                                                                           });

        public static ToolbarHelper EphemeralSettings => _ephemeralSettings.Value;

        /// <summary>
        /// Each of these three properties reads FileInvoker.ProductInfo again on every call.
        /// Application_Startup calls FileInvoker.QuoteDrive before anything in this class reads
        /// them.
        /// </summary>
        public static string SettingsDirectory => FileInvoker.ProductInfo.AppDataFolder;

        public static string SettingsFileClientPath => Path.Combine(SettingsDirectory, SettingStorage.CLIENT_SETTINGS_FILE);

        public static string SettingsFileServerPath => Path.Combine(SettingsDirectory, SettingStorage.SERVER_SETTINGS_FILE);

        /// <summary>
        /// Public and mutable static fields; nothing in this class reads or changes them after they
        /// are initialised.
        /// </summary>
        public static string AppName = "IxdaRex";
        public static bool IsFreeStatus = false;
        /// <summary>
        /// Null until FindAction builds it, or until UncheckPane creates one. It is disposed by
        /// DisableDatabase.
        /// </summary>
        private static QueueResolver _pingServer;
        /// <summary>
        /// Assigned in QuoteDrive and handed to the BookmarkLoader in FindAction. On the startup
        /// path that runs both, QuoteDrive therefore has to run first.
        /// </summary>
        private static DiskType _licenseLoader;
        /// <summary>
        /// Assigned in FindAction. Several lambdas, such as the licence debug getter and the
        /// screen-service addin setters, read this field at call time instead of capturing its
        /// value.
        /// </summary>
        private static BookmarkLoader _licenseService;
        private static AlertSystem _alertSystem;
        private static ScreenServer _screenService;
        /// <summary>
        /// Passed to QueueResolver, BookmarkLoader, AlertSystem and ScreenServer when they are
        /// built; nothing in this class assigns it.
        /// </summary>
        public static IServerTransport Transport;

        private const string extensionPublicKey = "-----BEGIN PUBLIC KEY-----\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnVOY9CXFlzDNSy+EmWek\n8AUzbo7/9WwIUn4nITX35X6AI2W5HJm5dzVaXOaP3oN8Dbei0zqwZOyqgmYxUdCV\nV3pAZqPekodDMa+eQxo59zuDNDCAjp2xb8qwG5l0OWA8rU8GsVcED6H2SguXt+1E\nQNwOxRLoszilgvjUze8Q8WxpVz1ihwYiv7dv/RoAqPkULkiayvZZxo5FLhsRmGWn\nzmqbzzh8Lkg4B8jJf8uKhVxBNNNAQYJtJBV3uqHIWHUvybfl3tRpOTsHwMLIP/N4\nbhU+ee+J9chS5sQqjJfv8mcJcDeoGdNm2i96M+C8FFq3CaZ13mIkpcn1cvip1U1V\neQIDAQAB\n-----END PUBLIC KEY-----";

        /// <summary>
        /// Registry path under HKEY_CURRENT_USER. CreateJavascriptPacketGen reads the
        /// "PacketGenDebugMode" value from it and FreeSelection reads "ScriptDebugMode".
        /// </summary>
        private const string DebugSettingsKey = "Software\\IxdaRex\\Debug";

        /// <summary>
        /// These three fields hold the engine parts as they were before UncheckPane replaced the
        /// registrations, so that QuoteBookmark can put them back.
        /// </summary>
        private QueueResolver _savedPingServer;
        private AlertSystem _savedAlertSystem;
        private ScreenServer _savedScreenService;
        private Task _backgroundTask;
        /// <summary>
        /// Set by ShowMainWindow. Application_Startup_Inner uses it only after the listed
        /// service-command cases and service mode have returned, which are the paths on which
        /// Application_Startup does not show the window.
        /// </summary>
        private IxdaRex.WPF.MainWindow _mainWindow;

        /// <summary>
        /// Prepares everything the in-process engine needs before FindAction: the licence status,
        /// custom actions, debug getters on the controller, settings, the database folder, the
        /// local database, and the remoting hooks and timeout. It must run after
        /// FileInvoker.QuoteDrive, because the settings paths read ProductInfo.
        /// </summary>
        public void QuoteDrive(XmlFileList controller)
        {
            _licenseLoader = new DiskType();
            FunctionQueue licenseQueryKey = _licenseLoader.QuoteDrive();

            var licenseStatus = licenseQueryKey.ProductType;

            // An Eval licence is upgraded by inspecting the key itself: for example, an Eval key
            // whose product is Pro turns licenseStatus into Professional, and any other product
            // leaves it at Eval. Only LoadCustomActions sees the upgraded value; LoadSettings
            // still receives the raw ProductType.
            if (licenseStatus == LicenseStatusMode.Eval)
            {
                DockingPaneCollection licenseInfo = default;
                string errorMessage = null;
                var authenticated = EditorManager.ResolveBitmap(licenseQueryKey.LicenseKey, out licenseInfo, out errorMessage);
                if (licenseInfo.Product == DockingPaneCollection.CommandToken.Pro)
                    licenseStatus = LicenseStatusMode.Professional;
                else if (licenseInfo.Product == DockingPaneCollection.CommandToken.Standard)
                    licenseStatus = LicenseStatusMode.Standard;
            }

            LoadCustomActions(licenseStatus);
            // Both getters are evaluated only when the controller calls them. This one returns
            // null until FindAction assigns _licenseService, and also when the current licence is
            // not an EditorManager.
            controller.LicenseDebugInfoGetter = () => (_licenseService?.GetCurrent() as EditorManager)?.FindAction();
            controller.CloudConnectInfoGetter = GetConnectionDebugInfo;

            LoadSettings(licenseQueryKey.ProductType);
            // The folder is applied only when it is both non-empty and existing; otherwise
            // DataPaths keeps its own default load path.
            if(!String.IsNullOrEmpty(Settings.GetServerSettings().DatabaseFolder))
            {
                if(System.IO.Directory.Exists(Settings.GetServerSettings().DatabaseFolder))
                { DataPaths.SetAssemblyLoadPath(Settings.GetServerSettings().DatabaseFolder); }
            }

            // PublishGroup returns false when the database file at the data path cannot be opened.
            // Its failures are reported to the controller through ClearMenuItem wrapped in a
            // DomainInvoker.
            if (!new ControlInvoker().PublishGroup<SQLitePCL.SQLite3Provider_e_sqlite3>(Path.Combine(DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false), ClientInvoker.DatabaseFile), new DomainInvoker(controller.ClearMenuItem)))
            {
                // The local database could not be opened: back it up and start over.
                var localClientDirectory = DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false);
                // Seconds since the Unix epoch. The {0:0} format on the next line rounds them to a
                // whole number, so 12345.6 seconds gives the name "ClientDatabaseBackup_12346".
                double unixTimestamp = (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                string newDatabaseDirectoryPath = Path.Combine(localClientDirectory, "ClientDatabaseBackup", string.Format("ClientDatabaseBackup_{0:0}", unixTimestamp));

                // This loop matches every entry whose name contains the database file name, which
                // includes side files sharing that name. The entry with the exact name is moved
                // into the backup folder under the timestamped name, and every other match is
                // deleted. ToList takes a snapshot of the matches, so the directory is not
                // enumerated while it is being changed.
                foreach (var directory in new DirectoryInfo(localClientDirectory).GetFileSystemInfos().Where(d => d.Name.Contains(ClientInvoker.DatabaseFile)).ToList())
                {
                    if(directory.Name.Equals(ClientInvoker.DatabaseFile))
                    {
                        // The backup folder is created on first use, since File.Move does not
                        // create missing folders.
                        if (!System.IO.Directory.Exists(Path.Combine(localClientDirectory, "ClientDatabaseBackup")))
                        { DirectoryInfo di = System.IO.Directory.CreateDirectory(Path.Combine(localClientDirectory, "ClientDatabaseBackup")); };

                        System.IO.File.Move(Path.Combine(localClientDirectory, ClientInvoker.DatabaseFile), newDatabaseDirectoryPath);
                    }
                    else
                    {
                      File.Delete(directory.FullName);
                    }
                }

                // When a "ClientCampus__Prev" folder is present, ToolboxList.SaveServer processes
                // the data directory. Any failure there is replaced by a message-only exception,
                // and the original exception is not kept as the inner one.
                if (Directory.Exists(Path.Combine(localClientDirectory, "ClientCampus__Prev")))
                {
                    try
                    {
                        ToolboxList.SaveServer(localClientDirectory);
                    }
                    catch { throw new Exception("Perhaps there is an old version of IxdaRex loaded? Please close the application and try again."); }
                }
            }

            // Initialize the remoting exception post-processors.
            RemotableBase.ServerExceptionFormatter = FormatServerException;
            // Both hooks are static on RemotableBase, so they apply to every remote call in the
            // process. FormatServerException turns an exception into JSON when it is sent, and
            // ParseServerException rebuilds it when it is received.
            RemotableBase.ServerExceptionUnformatter = ParseServerException;

            // Change the timeout of the remoting calls to 10 seconds
            Remoting.Globals.Timeout = TimeSpan.FromSeconds(10);
            return;
        }

        /// <summary>
        /// Registers script actions from the "js" packages that DeleteVector finds. This runs
        /// during QuoteDrive and again from OnLicenseApplied each time a licence is applied.
        /// </summary>
        private void LoadCustomActions(LicenseStatusMode licenseStatus)
        {
            List<ActionStream> customActions = new List<ActionStream>();

            foreach (var (actionJson, configFileName, actionName, actionFile) in DeleteVector(licenseStatus))
            {
                // Only packages of type "js" are used here; packages of every other type are
                // passed over.
                if (actionJson.Value<string>("PackageTypeID") == "js")
                {
                    // For example, with base folder ...\PluginWorkspace, package folder "Pack1"
                    // and PackageName "pack.json", the path is
                    // ...\PluginWorkspace\Pack1\pack.json. Path.Combine throws
                    // ArgumentNullException if PackageName or Filename is missing from the
                    // package.
                    var settingsPath = Path.Combine(configFileName, actionName, actionJson.Value<string>("PackageName"));
                    var scriptPath = Path.Combine(configFileName, actionName, actionJson.Value<string>("Filename"));

                    // An action is built only when both the settings file and the script file
                    // exist; if either one is missing, the package is skipped without any report.
                    if (File.Exists(settingsPath))
                    {
                        if (File.Exists(scriptPath))
                        {
                            var action = JObject.Parse(File.ReadAllText(settingsPath));
                            // The script text is passed through FileLoader.PublishGroup and stored
                            // under "Script" in the parsed settings object before the ActionStream
                            // is created from it.
                            action["Script"] = FileLoader.PublishGroup(File.ReadAllText(scriptPath));
                            var actionObject = new ActionStream(action);
                            customActions.Add(actionObject);
                        }
                    }
                }
            }

            // The actions are collected first and only then handed to AddinHelper.NavigateControl,
            // so none is registered if reading a later package throws.
            if (customActions.Any())
                foreach (var action in customActions)
                    AddinHelper.NavigateControl(action);
        }

        /// <summary>
        /// Reads an embedded resource by name, first from the application, then from the shared screen resources.
        /// </summary>
        public static string AllocateFile(string resourceName, bool throwExceptions)
        {
            // Stays null if both lookups fail. SettingStorage receives this method as its resource
            // loader in LoadSettings.
            string fileEntryArray = null;

            try
            {
                // Errors from the application's own resources are swallowed, so that a failed
                // lookup simply falls through to the shared screen resources.
                fileEntryArray = EmbeddedHelper.GetStringFromResource(resourceName, false);
            }
            catch
            {
            }

            // The second lookup runs only on a miss, so a resource present in both places is
            // always served from the application's own resources.
            if (fileEntryArray == null)
            {
                try
                {
                    fileEntryArray = ScreenResources.Resources.GetString(resourceName, false);
                }
                catch
                {
                }
            }

            // With throwExceptions false, a resource missing from both places yields null; with it
            // true, the lookup throws an exception that names the resource.
            if (fileEntryArray == null && throwExceptions)
                throw new Exception("Cannot load embedded resource: " + resourceName);

            return fileEntryArray;
        }

        /// <summary>
        /// Renames the legacy ".dat" settings files, then creates the SettingStorage and makes sure
        /// default settings exist for the given licence status.
        /// </summary>
        private void LoadSettings(LicenseStatusMode licenseStatus)
        {
            try
            {
                string oldSettingsClientPath = System.IO.Path.Combine(SettingsDirectory, "ClientSettings.dat");
                if (System.IO.File.Exists(oldSettingsClientPath))
                {
                    // A legacy file is moved only if the new file does not exist yet, so existing
                    // current settings are never overwritten. The catch below lets a locked or
                    // unreadable file leave the legacy file where it is without stopping startup.
                    if (!System.IO.File.Exists(SettingsFileClientPath))
                        System.IO.File.Move(oldSettingsClientPath, SettingsFileClientPath);
                }

                string oldSettingsServerPath = System.IO.Path.Combine(SettingsDirectory, "ServerSettings.dat");
                if (System.IO.File.Exists(oldSettingsServerPath))
                {
                    if (!System.IO.File.Exists(SettingsFileServerPath))
                        System.IO.File.Move(oldSettingsServerPath, SettingsFileServerPath);
                }
            }
            catch (Exception)
            {
            }

            Settings = new SettingStorage(SettingsDirectory, AllocateFile);
            // The handler is attached before EnsureDefaultSettingsCreated, so a server
            // configuration created just now starts with "SuperPing", the ID of the ICMP generator
            // that RegisterPacketGenerators registers.
            Settings.ServerConfigurationCreated += configuration => { configuration.Engine.PingTypeID = "SuperPing"; };
            Settings.EnsureDefaultSettingsCreated(licenseStatus);
        }

        /// <summary>
        /// Null until LoadSettings runs. FindAssistant, ApplyLicense, OnSquadStarted and the web
        /// server code all read this field.
        /// </summary>
        public static SettingStorage Settings;

        /// <summary>
        /// Disposes only the ping server and the licence service, skipping each one that is null.
        /// Application_Shutdown calls this method; the alert system and screen service are left as
        /// they are.
        /// </summary>
        public void DisableDatabase()
        {
            _pingServer?.Dispose();
            _licenseService?.Dispose();
        }

        /// <summary>
        /// Saves the current engine parts, creates fresh ones where none exist, and re-registers
        /// every type as Professional. QuoteBookmark undoes this. Calling UncheckPane twice in a
        /// row overwrites the saved parts with the Professional set.
        /// </summary>
        public void UncheckPane()
        {
            _savedPingServer = _pingServer;
            _savedAlertSystem = _alertSystem;
            _savedScreenService = _screenService;

            if (_pingServer == null)
                _pingServer = new QueueResolver();

            if (_alertSystem == null)
                _alertSystem = new AlertSystem(null, _pingServer, _licenseService, null);

            if (_screenService == null)
                _screenService = new ScreenServer(new ProcessService(), Transport);

            // Registration adds entries by ID, so these collections are emptied first; the
            // registries then hold exactly the Professional set.
            DirectoryManager.PacketGenInstances.Clear();
            _alertSystem.AlertActions.Clear();
            _alertSystem.AlertConditions.Clear();

            RegisterAlertTypes(LicenseStatusMode.Professional, _alertSystem);
            RegisterPacketGenerators(LicenseStatusMode.Professional);
            RegisterPlugins(LicenseStatusMode.Professional);
        }


        /// <summary>
        /// Empties the registries of the objects UncheckPane set up, restores the saved parts and
        /// re-registers under the restored ping server's effective mode. If no ping server had been
        /// saved, nothing is re-registered.
        /// </summary>
        public void QuoteBookmark()
        {
            DirectoryManager.PacketGenInstances.Clear();
            _alertSystem.AlertActions.Clear();
            _alertSystem.AlertConditions.Clear();

            _pingServer = _savedPingServer;
            _alertSystem = _savedAlertSystem;
            _screenService = _savedScreenService;

            if (_pingServer != null)
            {
                // EffectiveMode is the delegate that ApplyLicense or FindAction installed, so the
                // mode comes from the licence current at the time of this call.
                RegisterAlertTypes(_pingServer.EffectiveMode(), _alertSystem);
                RegisterPacketGenerators(_pingServer.EffectiveMode());
                RegisterPlugins(_pingServer.EffectiveMode());
            }
        }

        /// <summary>
        /// Adds the four built-in packet generators to the ping server. Each CreateGenerator or
        /// CreateSettings call returns a new object, and RequiredLicenseMode is Free only for
        /// "SuperPing".
        /// </summary>
        private void RegisterPacketGenerators(LicenseStatusMode licenseStatus)
        {
            _pingServer.AllocateMethod(new[]
                {
                    new PacketGenInfo
                    {
                        ID = "SuperPing",
                        GenericPacketType = GenericPacketType.Ping,
                        RequiredLicenseMode = LicenseStatusMode.Free, // Work in Free mode
                        Name = "Generic ICMP",
                        CreateGenerator = info =>
                        {
                            return new PluginTable();
                        },
                        CreateSettings = info =>
                        {
                            return new ConfigService();
                        },
                        SettingMetaFactory = GetIcmpSettingsMeta
                    },
                    new PacketGenInfo
                    {
                        ID = "SocketCreate",
                        GenericPacketType = GenericPacketType.Ping,
                        RequiredLicenseMode = LicenseStatusMode.Standard,
                        Name = "Raw Socket",
                        CreateGenerator = info =>
                        {
                            return new IcmpSocketsPInvoke();
                        },
                        CreateSettings = info =>
                        {
                            return new MethodSite();
                        },
                        SettingMetaFactory = GetSocketSettingsMeta
                    },
                    new PacketGenInfo
                    {
                        ID = "SimpleClientTCP",
                        GenericPacketType = GenericPacketType.Tcp,
                        RequiredLicenseMode = LicenseStatusMode.Standard,
                        Name = "Simple Client TCP",
                        CreateGenerator = info =>
                        {
                            return new WindowsUdpPacketGenerator();
                        },
                        CreateSettings = info =>
                        {
                            return new WindowsUdpSettings();
                        },
                        SettingMetaFactory = GetTcpSettingsMeta
                    },
                    new PacketGenInfo
                    {
                        ID = "ProtocolAgnostic",
                        GenericPacketType = GenericPacketType.Trace,
                        RequiredLicenseMode = LicenseStatusMode.Standard,
                        Name = "Protocol Agnostic",
                        CreateGenerator = info =>
                        {
                            return new ViewLoader();
                        },
                        CreateSettings = info =>
                        {
                            return new TextFileDictionary();
                        },
                        SettingMetaFactory = GetTraceSettingsMeta
                    }
               });

            // The "Scriptable" generator is added only when both this flag is set and
            // DockingPaneToken.SelectMenuItem returns a non-empty string. It sets no
            // GenericPacketType and no RequiredLicenseMode, so both keep their defaults, and its
            // metadata is fixed: empty traits and "{}" for both the template and the settings.
            if (StubTree.BackdoorEnabled)
            {
                // Load the experimental ping plugin
                if (!string.IsNullOrEmpty(DockingPaneToken.SelectMenuItem()))
                {
                    _pingServer.AllocateMethod(new[]
                        {
                            new PacketGenInfo
                            {
                                ID = "Scriptable",
                                Name = "Scriptable",
                                CreateGenerator = info =>
                                {
                                    return new DockingPaneToken();
                                },
                                CreateSettings = info =>
                                {
                                    return new ActivityList();
                                },
                                SettingMetaFactory = (info, settings) => new MetaStuff { Traits = "", Template = "{}", Settings = "{}" }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// This method and the three below it forward to FindAssistant unchanged, so all four
        /// built-in generators get their metadata the same way.
        /// </summary>
        private IMetaStuff GetIcmpSettingsMeta(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            return FindAssistant(Hub, settings);
        }

        private IMetaStuff GetSocketSettingsMeta(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            return FindAssistant(Hub, settings);
        }

        private IMetaStuff GetTcpSettingsMeta(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            return FindAssistant(Hub, settings);
        }

        private IMetaStuff GetTraceSettingsMeta(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            return FindAssistant(Hub, settings);
        }

        /// <summary>
        /// Returns null when there are no settings. Otherwise it takes the stored metadata for the
        /// generator's ID from Settings and replaces its Settings text with the serialized current
        /// settings object.
        /// </summary>
        public IMetaStuff FindAssistant(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            if (settings != null)
            {
                var metaStuffLocal = Settings.GetMetaStuff(Hub.ID);
                metaStuffLocal.Settings = new MetaUI.MetaSettings(settings).Serialize(false);
                return metaStuffLocal;
            }
            return null;
        }

        /// <summary>
        /// Metadata factory for the "cs" plug-in generators. Traits and template are read from the
        /// package's folder under PingTypes, using the file names the package's JSON gives.
        /// </summary>
        public IMetaStuff CloseComponent(PacketGenInfo Hub, IPacketGeneratorSettings settings)
        {
            if(settings != null)
            {
                var settingsFileStr = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PingTypes", Hub.OtherParameters.Value<string>("FolderName"), Hub.OtherParameters.Value<string>("TraitsFile"));
                var templateFilePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PingTypes", Hub.OtherParameters.Value<string>("FolderName"), Hub.OtherParameters.Value<string>("TemplateFile"));
                var metaData = new MetaStuff();

                // Each file is read only if it exists, so a missing traits or template file leaves
                // that field at its default instead of failing. Path.Combine above still throws if
                // the package has no FolderName, TraitsFile or TemplateFile entry.
                if (System.IO.File.Exists(settingsFileStr))
                    metaData.Traits = System.IO.File.ReadAllText(settingsFileStr);

                if (System.IO.File.Exists(templateFilePath))
                    metaData.Template = System.IO.File.ReadAllText(templateFilePath);

                metaData.Settings = new MetaUI.MetaSettings(settings).Serialize(false);

                return metaData;
            }
            else { return null; }
        }

        /// <summary>
        /// Handler for the licence service's UnregisterPlugin event, subscribed in FindAction. It
        /// applies the licence's ID and mode, then points the ping server's and the settings' mode
        /// delegates at this licence object, whose EffectiveMode is read again on each call.
        /// </summary>
        private void ApplyLicense(ILicense license)
        {
            _licenseService.ApplyLicense(license.ID, license.EffectiveMode);

            if (_pingServer != null)
            {
                _pingServer.EffectiveMode = () => license.EffectiveMode;
            }

            if (Settings != null)
            {
                Settings.GetLastEffectiveMode = () => license.EffectiveMode;
            }
        }

        /// <summary>
        /// Appends a plugin file name to the plugin path.
        /// </summary>
        /// <param name="pluginPath">Plugin path.</param>
        /// <param name="pluginFileArray">Plugin file in the plugin path.</param>
        /// <returns>The combined path, or an empty string if no file is given.</returns>
        private string CombinePluginPath(string pluginPath, string pluginFileArray)
        {
            // A missing file name gives an empty string instead of a path that ends in the folder.
            if (string.IsNullOrEmpty(pluginFileArray))
                return string.Empty;

            // This is plain concatenation, not Path.Combine. With path "LogToFile" and file
            // "Template.html" the result is "LogToFileTemplate.html", which matches the resource
            // naming used for "Settings.json". The plug-in paths in RegisterPlugins end with a
            // separator, so their names join as folder and file.
            return pluginPath + pluginFileArray;
        }

        /// <summary>
        /// Registers a condition type. One temporary T is created only to read its TypeID and
        /// TypeName. Each instance made later through Constructor gets ConditionType set to that
        /// ID.
        /// </summary>
        public void SearchBookmark<T>(string path)
            where T : AlertCondition, new()
        {
            var actionType = new AlertConditionType();
            var alertCond = new T();
            actionType.ID = alertCond.TypeID;
            actionType.Name = alertCond.TypeName;
            actionType.Constructor = () =>
            {
                var instanceCondition = new T();
                instanceCondition.ConditionType = actionType.ID;
                return instanceCondition;
            };
            actionType.Path = path;
            // The resource name is the path followed by "Settings.json", for example
            // "LatencyOverTimeSettings.json". The true flag asks GetString for a required
            // resource, and JObject.Parse throws if the text is not valid JSON.
            var settingsJson = JObject.Parse(ScreenResources.Resources.GetString(path + "Settings.json", true));
            actionType.Package = settingsJson;
            actionType.EditorIncludeFilename = CombinePluginPath(path, settingsJson.Value<string>("TemplateFile"));
            actionType.MetaIncludeFilename = CombinePluginPath(path, settingsJson.Value<string>("MetaFile"));
            actionType.ClientJSFilename = CombinePluginPath(path, settingsJson.Value<string>("ClientJS"));

            // The condition is added under its TypeID, which is why RegisterAlertTypes clears the
            // conditions before adding them again.
            _alertSystem.AlertConditions.Add(actionType.ID, actionType);
        }

        /// <summary>
        /// The twin of SearchBookmark for alert actions: the action type is registered with its
        /// settings resource, and each action it makes is passed to init first.
        /// </summary>
        private void ResolveBitmap<T>(string path, Action<T> init)
            where T : AlertAction, new()
        {
            var actionType = new AlertActionType();
            var alertAction = new T();
            actionType.ID = alertAction.TypeID;
            actionType.Name = alertAction.TypeName;
            actionType.Constructor = () =>
            {
                var instanceAction = new T();
                instanceAction.ActionType = actionType.ID;
                // A null init is allowed: the LogToFile and SendEmail registrations pass setup
                // code, while several others pass null.
                init?.Invoke(instanceAction);
                return instanceAction;
            };
            actionType.Path = path;
            var settingsJson = JObject.Parse(ScreenResources.Resources.GetString(path + "Settings.json", true));
            actionType.Package = settingsJson;
            actionType.EditorIncludeFilename = CombinePluginPath(path, settingsJson.Value<string>("TemplateFile"));
            actionType.MetaIncludeFilename = CombinePluginPath(path, settingsJson.Value<string>("MetaFile"));
            actionType.ClientJSFilename = CombinePluginPath(path, settingsJson.Value<string>("ClientJS"));

            // Added under the action's TypeID. UncheckPane and QuoteBookmark clear this collection
            // before registering again.
            _alertSystem.AlertActions.Add(actionType.ID, actionType);
        }

        /// <summary>
        /// Registers how the client performs an action the engine hands it: the action is read
        /// back from the event, joined to the engine and passed to init.
        /// </summary>
        private void GenerateEditor<T>(IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, XmlFileList controller, Action<T> init)
            where T : AlertAction, new()
        {
            // One factory per action TypeID; registering the same type again replaces the earlier
            // factory. GetOrCreateQueuedAction and the ClientAlertActionTested handler look
            // factories up here by the event's AlertActionType.
            _actions[new T().TypeID] = args =>
            {
                var action = new T();
                // The action's configuration arrives serialized in the event and is deserialized
                // into the new instance before the engine references are attached.
                SettingsBase.DeserializeInto(args.SerializedAlertAction, action);
                action.PingServer = pingServer;
                action.LicenseService = licenseService;
                action.AlertSystem = alertSystem;
                action.Alert = new Alert { Name = args.AlertName };
                // Exceptions raised by the action go to the controller's FindAssistant. init is
                // then called without a null check, so every caller of GenerateEditor supplies
                // one.
                action.ContextException += controller.FindAssistant;
                init(action);
                return action;
            };
        }

        /// <summary>
        /// The plug-in packages installed beside the program: each package file of a folder under
        /// PingTypes\ or PluginWorkspace\, with the base folder, the package's folder name and the
        /// file's name.
        /// </summary>
        private IEnumerable<(JObject, string, string, string)> DeleteVector(LicenseStatusMode licenseStatus)
        {
            // This is an iterator, so the disk is read only while the result is enumerated, and
            // each enumeration scans it again. PingTypes is scanned before PluginWorkspace, and a
            // base folder that does not exist is skipped.
            foreach (var baseFolder in new[] { "PingTypes", "PluginWorkspace" }.Select(folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder)).Where(Directory.Exists))
            {
                // Only the first level of subfolders is scanned, and within each of them only
                // files matching "*.json".
                foreach (var packageFolder in Directory.GetDirectories(baseFolder))
                {
                    foreach (var packageFile in Directory.GetFiles(packageFolder, "*.json"))
                    {
                        JObject package;
                        try
                        {
                            package = JObject.Parse(File.ReadAllText(packageFile));
                        }
                        catch (JsonException)
                        {
                            // A file that is not valid JSON is skipped. Other errors, such as an
                            // unreadable file, are not caught here and propagate to whoever is
                            // enumerating.
                            continue;
                        }
                        // Files without a PackageTypeID are not packages and are skipped. Each
                        // result holds the parsed JSON, the full base folder path, the package
                        // folder's own name and the file's name.
                        if (package.Value<string>("PackageTypeID") != null)
                            yield return (package, baseFolder, Path.GetFileName(packageFolder), Path.GetFileName(packageFile));
                    }
                }
            }
        }

        /// <summary>
        /// Given to SendEmail actions. It always draws through System.Drawing at scale 1.0,
        /// whatever platform OnStartup selected.
        /// </summary>
        private static NGraphics.IImageCanvas CreateSystemDrawingCanvas(NGraphics.Size nGraphicsSize)
        {
            var nPlatform = new NGraphics.SystemDrawingPlatform();
            return nPlatform.CreateImageCanvas(nGraphicsSize, 1.0, true);
        }

        /// <summary>
        /// Delegate handed to SendEmail as PP2ExportPlatformInfo. It fills the four outputs with
        /// MachineMD5 as the ID, the passphrase kind, the constant passphrase and an empty resource
        /// name.
        /// </summary>
        private static void GetExportPlatformInfo(out string hardCodedID, out DialogEditor secretKind, out string passphrase, out string resourceName)
        {
            hardCodedID = MachineMD5;
            secretKind = DialogEditor.Passphrase;
            passphrase = "YOUR_EXPORT_PASSPHRASE";
            resourceName = string.Empty;
        }

        /// <summary>
        /// Registers the built-in alert actions and conditions on _alertSystem. ModifySummary and
        /// RouteAdjustment are registered only for Professional; every other action and all four
        /// conditions are registered in every mode.
        /// </summary>
        private void RegisterAlertTypes(LicenseStatusMode licenseStatus, AlertSystem alertSystem)
        {
            ResolveBitmap<LogToFile>("LogToFile", action =>
            {
                // Runs each time an action is constructed. A LogToFile action without a log file
                // writes to the local data folder, to a file named DefaultLogFileName plus ".log".
                if (string.IsNullOrEmpty(action.LogFile)) action.LogFile = Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto), action.DefaultLogFileName + ".log");
            });
            ResolveBitmap<PlaySound>("PlaySound", action => action.HandleSoundCallback = PluginConverter.PublishGroup);

            // Create the web call action
            ResolveBitmap<WebRestCall>("WebRestCall", null);

            if (licenseStatus == LicenseStatusMode.Professional)
            {
                ResolveBitmap<ModifySummary>("ModifySummary", null);
                ResolveBitmap<RouteAdjustment>("RouteAdjustment", null);
            }

            ResolveBitmap<TrayNotification>("TrayNotification", null);
            ResolveBitmap<SendEmail>("SendEmail", action =>
            {
                action.CreatePlatformCanvas = CreateSystemDrawingCanvas;
                action.PP2ExportPlatformInfo = GetExportPlatformInfo;
            });

            // The conditions are cleared on the alertSystem argument but added through
            // SearchBookmark to _alertSystem. Every caller passes _alertSystem, so both refer to
            // the same collections.
            alertSystem.AlertConditions.Clear();

            SearchBookmark<LatencyOverTimeCondition>("LatencyOverTime");
            SearchBookmark<LatencySampleCountCondition>("LatencySampleCount");
            SearchBookmark<RouteHasIPCondition>("RouteHasIP");
            SearchBookmark<RouteChangedCondition>("RouteChanged");

            return;
        }

        /// <summary>
        /// Turns each package DeleteVector finds into an engine registration. A "cs" package
        /// becomes a packet generator and a "js" package becomes an alert action type; packages of
        /// any other type are ignored.
        /// </summary>
        private void RegisterPlugins(LicenseStatusMode licenseStatus)
        {
            foreach (var pluginInfo in DeleteVector(licenseStatus))
            {
                var plugin = pluginInfo.Item1;
                if (plugin.Value<string>("PackageTypeID") == "cs")
                {
                    _pingServer.AllocateMethod(new[]
                    {
                        new PacketGenInfo
                        {
                            // The package's JSON object is kept as OtherParameters.
                            // CreateJavascriptPacketGen, LoadPacketGenSettings and CloseComponent
                            // read FolderName and the file names from it, always under PingTypes.
                            ID = plugin.Value<string>("ID"),
                            Name = plugin.Value<string>("PackageName"),
                            CreateGenerator = CreateJavascriptPacketGen,
                            CreateSettings = LoadPacketGenSettings,
                            SettingMetaFactory = CloseComponent,
                            OtherParameters = plugin
                        }
                    });
                    continue;
                }
                else if (plugin.Value<string>("PackageTypeID") == "js")
                {
                    var actionType = new AlertActionType { ID = plugin.Value<string>("ID"), Name = plugin.Value<string>("PackageName") };
                    // A relative resource prefix such as "PluginWorkspace\Pack1\" is built from
                    // the package's FolderName. It ends with a separator, so file names can be
                    // appended to it directly.
                    var pluginPath = string.Concat("PluginWorkspace\\", (string)plugin["FolderName"], Path.DirectorySeparatorChar.ToString());
                    // The folder is named for this package's own files only, so each package's
                    // files are read from its folder.
                    _screenService.ResourceLoader.OnAfterChange += (s, e) => { if (e.keyId.StartsWith(pluginPath, StringComparison.OrdinalIgnoreCase)) e.FilePath = pluginPath; };
                    // The script is loaded once, at registration, and stored in the package
                    // object, which is also the type's Package. Constructor reads the stored text,
                    // so changes to the script file reach new actions only after the plug-ins are
                    // registered again.
                    plugin["Script"] = FileLoader.PublishGroup(_screenService.ResourceLoader.IncreasePlugin(pluginPath + (string)plugin["Filename"]));

                    // Each call builds a new scripted action. The engine parts are read from the
                    // static fields when the action is constructed, not when the type is
                    // registered, so actions built after UncheckPane or QuoteBookmark receive the
                    // current parts.
                    actionType.Constructor = () =>
                    {
                        var action = new ScriptedAlertAction();
                        action.ActionType = actionType.ID;
                        action.PingServer = _pingServer;
                        action.AlertSystem = _alertSystem;
                        action.LicenseService = _licenseService;
                        action.Engine.EngineName = "AlertAction:" + actionType.Name;
                        // The "HostLookup" function is added only to the engine of the package
                        // with this exact ID.
                        if (actionType.ID == "user:plugin.HostLookup")
                            action.Engine.Add("HostLookup", new Func<bool>(PartitionQueue.NavigateControl));

                        // Run the plugin script
                        action.Engine.SetScript((string)plugin["Script"]);

                        // The settings file is read again for every action constructed.
                        // ExpandoObjectConverter turns nested JSON objects into nested
                        // ExpandoObjects, so scripts can read the settings as dynamic members.
                        var settingsJson = _screenService.ResourceLoader.IncreasePlugin(pluginPath + plugin.Value<string>("FlexiInputFile"));
                        var converter = new Newtonsoft.Json.Converters.ExpandoObjectConverter();
                        action.Settings = JsonConvert.DeserializeObject<ExpandoObject>(settingsJson, converter);
                        return action;
                    };

                    actionType.Path = pluginPath;
                    actionType.Package = plugin;
                    // Each of these three file fields becomes an empty string when the package
                    // leaves it out, rather than a bare prefix.
                    actionType.EditorIncludeFilename = string.IsNullOrEmpty(plugin.Value<string>("TemplateFile")) ? "" : pluginPath + plugin.Value<string>("TemplateFile");
                    actionType.MetaIncludeFilename = !string.IsNullOrEmpty(plugin.Value<string>("MetaFile")) ? pluginPath + plugin.Value<string>("MetaFile") : "";
                    actionType.ClientJSFilename = !string.IsNullOrEmpty(plugin.Value<string>("ClientJS")) ? pluginPath + plugin.Value<string>("ClientJS") : "";
                    _alertSystem.AlertActions.Add(actionType.ID, actionType);
                }
            }
        }

        /// <summary>
        /// CreateSettings callback for "cs" plug-in generators. It reads the FlexiInputFile from
        /// the package's PingTypes folder each time settings are created; File.ReadAllText throws
        /// if that file is missing.
        /// </summary>
        private JavascriptPacketGenSettings LoadPacketGenSettings(PacketGenInfo hub)
        {
            var settings = new JavascriptPacketGenSettings();

            var json = File.ReadAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PingTypes", hub.OtherParameters.Value<string>("FolderName"), hub.OtherParameters.Value<string>("FlexiInputFile")));
            var converter = new Newtonsoft.Json.Converters.ExpandoObjectConverter();

            var scriptOptions = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(json, converter);
            settings.Settings = scriptOptions;

            return settings;
        }

        /// <summary>
        /// CreateGenerator callback for "cs" plug-in generators. It creates the script generator
        /// and, when the registry debug value is set, also a debug window attached to it.
        /// </summary>
        private JavascriptPacketGen CreateJavascriptPacketGen(PacketGenInfo hub)
        {
            #region Get DebugMode status
            string registryValue = "";

            // OpenSubKey returns null when the key does not exist, which leaves registryValue as
            // the empty default.
            using (var userSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(DebugSettingsKey, true))
            {
                try
                {
                    if (userSettingsKey != null)
                    {
                        registryValue = Convert.ToString(userSettingsKey.GetValue("PacketGenDebugMode", registryValue), CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    // Ignore
                }
            }

            // Any value that is not blank turns debug mode on, and the same value is used as the
            // debug window's script folder.
            var isRunningInDebugMode = !string.IsNullOrWhiteSpace(registryValue);
            #endregion

            var resourceInterceptor = new ControlToken();
            DialogStack debugWindow = null;

            if (isRunningInDebugMode)
            {
                debugWindow = DialogStack.ClearMenuItem(null);
                debugWindow.scriptFolder = registryValue;

                // When the main window closes, the debug window's dispatcher is shut down, which
                // ends that window's thread.
                EventHandler closeDebugWindow = (s, e) => debugWindow.Dispatcher.InvokeShutdown();

                var childWindow = IxdaRex.WPF.MainWindow.Instance;
                // If the main window belongs to another thread, the Closed subscription is made on
                // that window's dispatcher. Otherwise the application's own MainWindow is
                // subscribed directly.
                if (childWindow != null && childWindow.Dispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                    childWindow.Dispatcher.Invoke(() => childWindow.Closed += closeDebugWindow);
                else
                    MainWindow.Closed += closeDebugWindow;

                resourceInterceptor.OnAfterChange += debugWindow.LoadResourcePassthrough;
            }

            var jSPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PingTypes", hub.OtherParameters.Value<string>("FolderName"), hub.OtherParameters.Value<string>("Filename"));
            // The package's script is read from its folder under PingTypes.
            resourceInterceptor.OnAfterChange += (s, e) => e.FilePath = Path.GetDirectoryName(jSPath);

            // The script text is read through the interceptor each time the engine asks for its
            // code, not just once here.
            var packetGenerator = new JavascriptPacketGen(hub) { GetEngineJavascriptCode = () => resourceInterceptor.IncreasePlugin(jSPath) };

            if (isRunningInDebugMode)
            {
                packetGenerator.IsDebugging = isRunningInDebugMode;
                // Before every engine run, the debug window is given the engine and the script
                // path.
                packetGenerator.AboutToExecuteJSEngine += () => { debugWindow.DisableDatabase(packetGenerator.Engine, jSPath); };
            }

            return packetGenerator;
        }

        /// <summary>
        /// Attaches a script debug window to the screen service when the "ScriptDebugMode" registry
        /// value is set. It runs after FindAction, because it uses _screenService.
        /// </summary>
        public void FreeSelection(XmlFileList controller)
        {

            #region Get DebugMode status
            string userSetting = "";

            using (var userSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(DebugSettingsKey, true))
            {
                try
                {
                    if (userSettingsKey != null)
                    {
                        userSetting = Convert.ToString(userSettingsKey.GetValue("ScriptDebugMode", userSetting), CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    // Ignore
                }
            }

            var isDebugMode = !string.IsNullOrWhiteSpace(userSetting);
            #endregion

            if (isDebugMode)
            {
                _screenService.DebugEnabled = true;
                var debugWindow = DialogStack.ClearMenuItem(new DomainInvoker(controller.FindAssistant));
                debugWindow.scriptFolder = userSetting;
                // The window's enable switch writes straight into IconAttribute.anp.
                debugWindow.enabledChanged = enabled => IconAttribute.anp = enabled;
                debugWindow.Loader = _screenService.ResourceLoader;
                // The debug window receives three loader events: component list changes, resources
                // being got, and the after-change hook that can redirect file paths.
                _screenService.ResourceLoader.OnComponentListChanged += debugWindow.Loader_BeforeResourceExpansion;
                _screenService.ResourceLoader.OnChange += debugWindow.Loader_OnGotResource;
                _screenService.ResourceLoader.OnAfterChange += debugWindow.LoadResourcePassthrough;
                _screenService.OnScriptAboutToLoad += (engine, engineOptions, invoker) =>
                {
                    // Each script starts in the rootNode step mode before the debug window is
                    // given its engine, options and invoker.
                    debugWindow.stepMode = DialogStack.ProcessAttribute.rootNode;
                    debugWindow.DisableDatabase(engine, engineOptions, invoker);
                };

                EventHandler closeDebugWindow = (s, e) => debugWindow.Dispatcher.InvokeShutdown();

                var childWindow = IxdaRex.WPF.MainWindow.Instance;
                // This branch and the one below it differ only in which thread subscribes to
                // Closed. The return ends the method, as nothing follows it.
                if (childWindow != null && childWindow.Dispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                {
                    childWindow.Dispatcher.Invoke(() => childWindow.Closed += closeDebugWindow);
                    return;
                }

                MainWindow.Closed += closeDebugWindow;
            }
        }

        /// <summary>
        /// Registers the only client-side action factory, TrayNotification, and subscribes to the
        /// alert system's fired and tested events. An event whose AlertActionType has no factory
        /// makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        private void RegisterClientAlertActions(IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, XmlFileList controller)
        {
            GenerateEditor<TrayNotification>(pingServer, licenseService, alertSystem, controller, trayAction =>
            {
                trayAction.PerformTrayIconChange = showAlert =>
                {
                    // Both callbacks look up MainWindow.Instance every time they run, so an action
                    // that fires while there is no main window does nothing.
                    if (IxdaRex.WPF.MainWindow.Instance != null)
                    {
                        // True shows the alert on the tray icon through FindXmlFile; false resets
                        // it through DisableDatabase.
                        if (showAlert)
                        {
                            IxdaRex.WPF.MainWindow.Instance.TrayIcon.FindXmlFile();
                            return;
                        }
                        IxdaRex.WPF.MainWindow.Instance.TrayIcon.DisableDatabase();
                    }
                };
                trayAction.PerformTrayNotification = (title, message, isError) =>
                {
                    if (IxdaRex.WPF.MainWindow.Instance != null)
                        IxdaRex.WPF.MainWindow.Instance.TrayIcon.QuoteBookmark(title, message, isError);
                };
            });

            alertSystem.ClientAlertActionFired += PerformClientAlertAction;
            // A test always builds a new action from the factory instead of using the queue, so
            // testing never starts or changes the queued instance.
            alertSystem.ClientAlertActionTested += e =>
            {
                var collectorID = pingServer.GetCollectorIDBySessionID(e.SessionID);
                var collector = pingServer.GetCollectorByID(collectorID);
                var host = collector.GetHost(e.HostID);
                var action = _actions[e.AlertActionType].Invoke(e);
                var testResult = action.TestAlert(action.Alert, collector, host);
            };
        }

        /// <summary>
        /// One entry per distinct combination of alert, session, host and action ID, holding the
        /// action instance that is reused whenever an event with that combination fires again.
        /// </summary>
        private class QueuedAlertAction
        {
            public int AlertID { get; set; }
            public string SessionID { get; set; }
            public int HostID { get; set; }
            public int AlertActionID { get; set; }
            public AlertAction AlertAction { get; set; }
        }

        /// <summary>
        /// Action factories keyed by TypeID, filled by GenerateEditor.
        /// </summary>
        readonly Dictionary<string, Func<IClientAlertActionEventArgs, AlertAction>> _actions = new Dictionary<string, Func<IClientAlertActionEventArgs, AlertAction>>();
        /// <summary>
        /// Nothing in this class removes entries, so each distinct combination keeps its action for
        /// the life of the application object.
        /// </summary>
        readonly List<QueuedAlertAction> _actionQueue = new List<QueuedAlertAction>();

        /// <summary>
        /// Finds the queued action for the event, creating and queueing it if there is none yet.
        /// </summary>
        private QueuedAlertAction GetOrCreateQueuedAction(IClientAlertActionEventArgs actionEventArgs)
        {
            // A linear search on the four IDs. The action type and the alert name are not part of
            // the key.
            var queueItem = _actionQueue.FirstOrDefault(
                n => n.AlertID == actionEventArgs.AlertID
                  && n.SessionID == actionEventArgs.SessionID
                  && n.HostID == actionEventArgs.HostID
                  && n.AlertActionID == actionEventArgs.AlertActionID
                );

            if (queueItem == null)
            {
                // The first event for a combination creates the action through its factory; later
                // events for the same combination reuse it.
                var action = this._actions[actionEventArgs.AlertActionType].Invoke(actionEventArgs);
                queueItem = new QueuedAlertAction
                {
                    AlertID = actionEventArgs.AlertID,
                    SessionID = actionEventArgs.SessionID,
                    HostID = actionEventArgs.HostID,
                    AlertActionID = actionEventArgs.AlertActionID,
                    AlertAction = action
                };
                _actionQueue.Add(queueItem);

            }

            // The name is refreshed on every event, so a renamed alert shows its new name in the
            // kept action.
            queueItem.AlertAction.Alert.Name = actionEventArgs.AlertName;

            return queueItem;
        }

        /// <summary>
        /// Starts the queued action for the event if needed and performs it.
        /// </summary>
        private void PerformClientAlertAction(IClientAlertActionEventArgs actionEventArgs)
        {
            var queueItem = GetOrCreateQueuedAction(actionEventArgs);

            // The action is started lazily on its first use and then left running for later
            // events.
            if (!(queueItem.AlertAction).Started)
                (queueItem.AlertAction).Start();

            (queueItem.AlertAction).PerformAction(actionEventArgs.ConditionStatePassed ? DatabaseTree.nextAddress : DatabaseTree.rootNode, actionEventArgs.ConditionStateChanged, actionEventArgs.TraceEventArgs);
        }

        /// <summary>
        /// Handed to QueueResolver as a callback; it raises the priority of whichever thread calls
        /// it, not of the UI thread.
        /// </summary>
        private void RaiseThreadPriority()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
        }

        /// <summary>
        /// Builds and starts the in-process engine. QuoteDrive must have run first, because the
        /// settings, _licenseLoader and the database come from it. Protocol URL, client storage,
        /// ping server, licence service, alert system, screen service, registrations, timers and
        /// pinging follow in that order. The licence service is also returned through the out
        /// parameter for ServerConnection.Create.
        /// </summary>
        public void FindAction(XmlFileList controller, bool premiumServer, out BookmarkLoader licenseService)
        {
            // The protocol URL is written into Settings before the ClientInvoker and the ping
            // server read them.
            ApplyProtocolUrl();

            var clientInvoker = new ClientInvoker();
            clientInvoker.Open(Settings, controller.FindAssistant);
            clientInvoker.StorageManager.PublishGroup += ex => controller.FindAssistant(ex);

            // The ping server takes the product info, transport, settings, the client's storage
            // manager and the priority callback.
            _pingServer = new QueueResolver(FileInvoker.ProductInfo, Transport, Settings, clientInvoker.StorageManager, RaiseThreadPriority, null, true)
            {
                DnsResolver = DeviceToken.colorInstance
            };
            _pingServer.DeleteVector += controller.FindAssistant;
            _pingServer.SaveTextFile += controller.ClearMenuItem;
            _pingServer.SaveServer += controller.ClearMenuItem;
            _pingServer.SquadStartedRunning += OnSquadStarted;
            _pingServer.SetExceptionBundleSystemStates = bundle => controller.DeleteVector(bundle, false);
            _pingServer.DisposeProcess(new Func<MethodScope>(MethodScope.FindXmlFile<SymbolTable, StoreQueue, DeviceToken>));
            // When the agent becomes enabled, ListNode is called.
            _pingServer.AgentEnablementChanged += args =>
            {
                if (args.Enabled)
                    _pingServer.ListNode();
            };
            _pingServer.bde = new QueueResolver.PaneAttribute(StoreScope.SelectMenuItem);

            // _licenseLoader comes from QuoteDrive; if QuoteDrive has not run, the BookmarkLoader
            // gets null here.
            _licenseService = new BookmarkLoader(_licenseLoader, Transport);
            _licenseService.NavigateControl += controller.FindAssistant;
            _licenseService.UnregisterPlugin += ApplyLicense;
            _licenseService.LicenseApplied += OnLicenseApplied;

            licenseService = _licenseService;

            // The handlers are attached above before the licence is validated and applied, so any
            // events raised by validating and applying reach ApplyLicense and OnLicenseApplied.
            var license = _licenseService.ValidateLicense();
            license.Apply(license.EffectiveMode);

            // ToList takes a snapshot of the registered addins, so registering stat definitions
            // cannot disturb the enumeration.
            foreach (var actionType in AddinHelper.colorInstance.ToList())
            {
                _pingServer.StatDefs.AddScriptedDef(new ScriptedHostStatDef(actionType.Settings));
            }

            // This captures the licence validated above. A later ApplyLicense call replaces the
            // delegate with one bound to the new licence.
            _pingServer.EffectiveMode = () => license.EffectiveMode;
            _pingServer.GetCurrentLicense = () => _licenseService.GetCurrent() as EditorManager;

            ConfigManager.PublishGroup(ApplyMagHubConfigUrlAsync, ex => controller.FindAssistant(ex));

            _alertSystem = new AlertSystem(clientInvoker.StorageManager.MasterStorage.AlertConfigStorage, _pingServer, _licenseService, Transport);
            _alertSystem.ContextException += ex => controller.FindAssistant(ex);

            _screenService = new ScreenServer(new ProcessService(), Transport);
            // The same alert system is exposed to scripts under two addin names.
            _screenService.ScriptAddins.Add("IxdaRex.AlertSystem", _alertSystem);
            _screenService.ScriptAddins.Add("Magneto.AlertSystem", _alertSystem);
            _screenService.ScriptAddins.Add("IxdaRex.PingServer", _pingServer);
            // The reboot function reports true when the process runs as administrator or the main
            // window is connected to the service.
            _screenService.ScriptAddins.Add("CL.RebootMachine", new Func<bool>(() => DataPaths.IsAdministrator() || IxdaRex.WPF.MainWindow.IsServiceConnected));
            // Setters are evaluated when a script asks, so scripts see the current settings,
            // licence and cloud flags, not the ones present at startup.
            _screenService.ScriptAddinSetters.Add("IxdaRex.IMetaSettings", () => Settings.GetServerSettings());
            _screenService.ScriptAddinSetters.Add("PL", () => _licenseService.GetCurrent());
            _screenService.ScriptAddinSetters.Add("PE", () => _pingServer.IsCloudConnectBetaEnabled());
            _screenService.ScriptAddinSetters.Add("Library.LoadScriptWithAddins", () => _pingServer.IsMagnetoEnabledAsync());
            _screenService.ScriptAddinSetters.Add("CL.pingsAreEnabled", () => _pingServer.IsSentinelEnabled());

            RegisterAlertTypes(license.EffectiveMode, _alertSystem);
            RegisterPacketGenerators(license.EffectiveMode);
            RegisterPlugins(license.EffectiveMode);

            _pingServer.SettingsChangedEvent += OnSettingsChanged;

            // Raises the system timer resolution before pinging starts, so that timed sends use
            // the finer period.
            BeginHighResolutionTimer(controller);

            try
            {
                // A failure here is reported and startup continues.
                _pingServer.SplitAspect();
            }
            catch (Exception ex)
            {
                controller.FindAssistant(ex);
            }

            // This is async void: it is started and not awaited, and it reports its own
            // exceptions.
            ApplyCloudConnectAgentConfig();

            #region  Start Pinging, Sentinel, and Magneto

            #region Configure Pinging
            try
            {
                // A new default squad is started only for a non-premium server with a free licence
                // and CloudConnect off; in every other case HideSolution runs instead. The
                // synchronous wait on the async check throws the original exception, which the
                // catch reports.
                if (!premiumServer && license.IsFreeMode() && !_pingServer.IsMagnetoEnabledAsync().GetAwaiter().GetResult())
                    _pingServer.StartNewSquad(null);
                else
                    _pingServer.HideSolution();

                if (_pingServer.IsSentinelEnabled())
                    _pingServer.ListNode();
            }
            catch (Exception ex)
            {
                controller.FindAssistant(ex);
            }
            #endregion

            #region Start Connection Maintainers
            try
            {
                // The null-conditional calls skip whichever client does not exist.
                _pingServer.CloseComponent.SentinelClient?.StartConnectionMaintainer();
                _pingServer.CloseComponent.MagnetoClient?.StartConnectionMaintainer();
            }
            catch (Exception ex)
            {
                controller.FindAssistant(ex);
            }
            #endregion
            #endregion

            #region Constrain Sample Sets
            // Free allows 1 collector, Standard 2, and every other mode has no cap (-1). For
            // example, a Standard licence with 3 collectors and CloudConnect off starts a new
            // squad. This check is outside the try blocks, and .Result wraps any failure in an
            // AggregateException.
            var maximumCollectors = -1;
            if (license.EffectiveMode == LicenseStatusMode.Free)
                maximumCollectors = 1;
            else if (license.EffectiveMode == LicenseStatusMode.Standard)
                maximumCollectors = 2;

            if (maximumCollectors > 0 && _pingServer.CollectorCount() > maximumCollectors)
                if (!_pingServer.IsMagnetoEnabledAsync().Result)
                    _pingServer.StartNewSquad(null);
            #endregion

            _pingServer.CloseComponent.CreateBundleFromException = controller.CloseComponent;

            // The web server is set up only under a Professional licence; StartWebServer stays
            // null otherwise.
            if (license.EffectiveMode == LicenseStatusMode.Professional)
            {
                AddOutline(controller);
            }
        }

        /// <summary>
        /// Applies the command-line protocol URL to Settings. An auto-register URL is first
        /// exchanged for a canonical URL using this machine's client key. Any failure is reported
        /// as an invalid-link exception, and startup goes on.
        /// </summary>
        private void ApplyProtocolUrl()
        {
            if (string.IsNullOrEmpty(AppArguments.IxdaRexProtocolUrl))
                return;

            try
            {
                if (MagHubConfigUrl.TryParse(AppArguments.IxdaRexProtocolUrl, out var magHubConfigUrl))
                {
                    var configUrl = AppArguments.IxdaRexProtocolUrl;
                    if (magHubConfigUrl.Mode == MagHubConfigMode.AutoRegister)
                    {
                        var clientKey = GetExistingClientKey();
                        // Without a stored client key, auto-registration is refused and the URL is
                        // not applied.
                        if (string.IsNullOrEmpty(clientKey))
                        {
                            MessageBox.Show("authLinkURL parameter contains a message of 'autoregister'. Registration fo this client is not allowed on this machine!");
                            return;
                        }

                        configUrl = GetCanonicalUrl(magHubConfigUrl, clientKey);
                    }

                    // An empty result, for example a server reply that has no currentClientKey,
                    // leaves the settings unchanged.
                    if (!string.IsNullOrEmpty(configUrl))
                        Settings.UseMagHubConfigUrl(configUrl);
                }
            }
            catch (Exception ex)
            {
                var newEx = new Exception("authLinkURL parameter is not valid. Pinging has been stopped or it might not function as desired.",
                                          ex);
                ExceptionHandler.SearchBookmark(newEx);
            }
        }

        private string GetExistingClientKey()
        {
            // The value name joins the machine and user names, so machine "HOST" with user "user"
            // reads the value "HOST-user". A missing value gives "", which is then trimmed.
            return DatabaseScope.GetValue<string>("HKEY_LOCAL_MACHINE\\SOFTWARE\\IxdaRex\\Installer",
                                                    Environment.MachineName + "-" + Environment.UserName,
                                                    "").Trim();
        }

        private string GetCanonicalUrl(MagHubConfigUrl magHubConfigUrl, string currentClientKey)
        {
            // A GET to api/autoregister/ followed by the URL's unique ID, with the client key and
            // MachineMD5 added as query values by SetQuery. The call blocks on .Result, and the
            // returned JSON's "currentClientKey" string is the URL applied to the settings.
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                var requestUri = new UriBuilder(magHubConfigUrl.MagHubServer);
                requestUri.Path = "api/autoregister/" + magHubConfigUrl.UniqueID;
                requestUri.SetQuery(new { clientKey = currentClientKey, clientIdentifier = MachineMD5 });
                var result = httpClient.GetStringAsync(requestUri.Uri).Result;
                return Newtonsoft.Json.Linq.JObject.Parse(result).Value<string>("currentClientKey");
            }
        }

        /// <summary>
        /// Callback given to ConfigManager.PublishGroup. It applies a config URL to the ping server
        /// and starts the sentinel when the sentinel is enabled.
        /// </summary>
        private async Task ApplyMagHubConfigUrlAsync(string configUrl)
        {
            _pingServer.UseMagHubConfigUrl(configUrl, false);
            if (await _pingServer.IsSentinelEnabledAsync())
                _pingServer.ListNode();
        }

        private void BeginHighResolutionTimer(XmlFileList controller)
        {
            try
            {
                var timecapsEx = default(AssistantManager);
                // timeGetDevCaps fills the structure, whose first field is the minimum timer
                // period the system supports. Its size, 8 bytes, is passed as the second argument.
                var size = ListDevice(ref timecapsEx, (uint)Marshal.SizeOf<AssistantManager>());
                // timeBeginPeriod is asked for that minimum period, which makes the system timer
                // as fine as possible for this process.
                var beginResult = SelectMenuItem(timecapsEx.colorInstance);
            }
            catch (Exception ex)
            {
                controller.FindAssistant(ex);
            }
        }

        [DllImport("winmm.dll", EntryPoint = "timeGetDevCaps", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern uint ListDevice(ref AssistantManager colorInstance, uint nextAddress);

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern uint SelectMenuItem(uint colorInstance);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern uint ProcessView(uint colorInstance);


        /// <summary>
        /// Matches the layout of the winmm TIMECAPS structure: colorInstance holds the minimum
        /// period and nextAddress the maximum period, both in milliseconds.
        /// </summary>
        public struct AssistantManager
        {
            public uint colorInstance;
            public uint nextAddress;
        }

        /// <summary>
        /// Saves the running squad's GUID, or null when no squad is running, and writes the
        /// settings only when the stored value differs, so that restarting the same squad does not
        /// save again.
        /// </summary>
        private void OnSquadStarted(ISquad squad)
        {
            var ss = Settings.GetServerSettings();
            if (!string.Equals(ss?.LastSquadGuid, squad != null ? squad.Guid.ToString() : null))
                if (ss != null)
                {
                    ss.LastSquadGuid = squad != null ? squad.Guid.ToString() : null;
                    Settings.SaveServerSettings(ss);
                }
        }

        /// <summary>
        /// Handler for LicenseApplied. A licence that is not entitled pauses every running
        /// collector unless its mode is Free. The custom actions are then reloaded for the new mode
        /// through AddinHelper.FindXmlFile.
        /// </summary>
        private void OnLicenseApplied(ILicense appliedLicense)
        {
            if (!appliedLicense.Entitled)
            {
                if (appliedLicense.EffectiveMode != LicenseStatusMode.Free)
                    _pingServer?.PauseAllRunningCollectors();
            }

            CoreLib.AddinHelper.FindXmlFile
            (
              () =>
              {
                  LoadCustomActions(appliedLicense.EffectiveMode);
              }
            );
        }

        /// <summary>
        /// Null until AddOutline runs, which happens only under Professional. OnSettingsChanged
        /// checks for null before calling it.
        /// </summary>
        public Action StartWebServer { get; private set; }

        /// <summary>
        /// Stores the web-server start routine and runs it once immediately. The routine checks the
        /// Professional licence and the enabled flag again on every run, so OnSettingsChanged can
        /// call it again later. Errors go to the controller instead of propagating.
        /// </summary>
        public void AddOutline(XmlFileList controller)
        {
            StartWebServer = () =>
           {
               try
               {
                   if (_licenseService.FindXmlFile != LicenseStatusMode.Professional)
                       return;

                   if (Settings.GetServerSettings().WebServerSettings.ServerEnabled)
                   {
                       // The server connection is created synchronously by blocking on the task,
                       // inside the try.
                       var serverClient = ServerConnection.Create(null, _pingServer, _licenseService, _alertSystem, _screenService).GetAwaiter().GetResult();

                       // Path.Combine with a single element returns that element unchanged, so
                       // this is simply the base directory.
                       var directoryCurrentExecute = Path.Combine(new[]
                       {
                           AppDomain.CurrentDomain.BaseDirectory
                       });

                       DeviceEventArgsSymbolDictionary.FindXmlFile(serverClient, Settings, ListVector, directoryCurrentExecute, controller.FindAssistant);
                   }
               }
               catch (Exception ex)
               {
                   controller.FindAssistant(ex);
               }
           };

            StartWebServer();
        }

        /// <summary>
        /// Passes new web server settings to DeviceEventArgsSymbolDictionary. If its running flag
        /// or port no longer match the new settings, AllocateFile is called. For example, a server
        /// running on 8080 whose port changes to 8081 triggers AllocateFile, and if the server then
        /// reports that it is not running, StartWebServer starts it again with the new settings,
        /// provided the licence is Pro.
        /// </summary>
        private void OnSettingsChanged(ISettingsChangedEventArgs settingsChangedEventArgs)
        {
            var ws = QueueResolver.SettingStorage.GetServerSettings().WebServerSettings;
            DeviceEventArgsSymbolDictionary.NavigateControl(ws);

            if (DeviceEventArgsSymbolDictionary.PublishGroup != ws.ServerEnabled || DeviceEventArgsSymbolDictionary.QuoteDrive != ws.Port)
                DeviceEventArgsSymbolDictionary.AllocateFile();

            if (!DeviceEventArgsSymbolDictionary.PublishGroup)
            {
                if (ws.ServerEnabled && StartWebServer != null)
                    if (_licenseService.GetCurrent().IsProMode())
                        StartWebServer();
            }
        }

        /// <summary>
        /// Canvas factory for the web server; it uses the platform selected in OnStartup.
        /// </summary>
        public static NGraphics.IImageCanvas ListVector(NGraphics.Size nGraphicsSize)
        {
            return NGraphics.Platforms.Current.CreateImageCanvas(nGraphicsSize, 1.0, true);
        }

        /// <summary>
        /// Removes tool entries under the current user's "Software\IxdaRex\Tools" key whose value
        /// contains "managementstudio.exe", ignoring case, in both the 64-bit and 32-bit registry
        /// views. Errors on a single value are skipped, and the outer catch means the method never
        /// throws.
        /// </summary>
        public static void ViewPackage()
        {
            try
            {
                var views = new[]
                {
                    Microsoft.Win32.RegistryView.Registry64,
                    Microsoft.Win32.RegistryView.Registry32
                };

                foreach (var view in views)
                {
                    using (var localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, view))
                    {
                        using (var registryKey = localKey?.OpenSubKey("Software\\IxdaRex\\Tools", true))
                        {

                          var registryEntries = registryKey == null ? null : registryKey.GetValueNames();

                            if (registryEntries != null)
                                foreach (var registryEntry in registryEntries)
                                {
                                    try
                                    {
                                        var value = Convert.ToString(registryKey.GetValue(registryEntry), CultureInfo.InvariantCulture);
                                        // The text is lower-cased before matching, and a null
                                        // value compares as not true, so that entry is kept.
                                        if (value?.ToLowerInvariant().Contains("managementstudio.exe") == true)
                                            registryKey.DeleteValue(registryEntry);
                                    }
                                    catch
                                    {
                                    }
                                }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs FileInvoker.QuoteDrive and sets DebugScript again, then passes each licence server
        /// from a new DiskType to the ActivityEditor, calling QuoteBookmark once after all of them
        /// have been added.
        /// </summary>
        private void RegisterLicenseServers()
        {
            FileInvoker.QuoteDrive(new DeploymentResolver());
            IconHelper.DebugScript = FileInvoker.ProductInfo.ProductOS.ToString();
            DiskType licenseLoader = new DiskType();
            ActivityEditor uiTypes = new ActivityEditor();
            foreach (BookmarkInfo licenseServer in licenseLoader.AllocateFile)
            {
                uiTypes.UncheckPane(licenseServer);
            }

            uiTypes.QuoteBookmark();
        }

        /// <summary>
        /// This is async void, so FindAction continues without waiting. A null config does nothing,
        /// and exceptions, including those thrown after the await, are caught here and reported.
        /// </summary>
        private async void ApplyCloudConnectAgentConfig()
        {
            try
            {
                CloudConnectAgentConfig agentConfig = CommandFactory.PublishGroup();
                if (agentConfig == null)
                    return;

                await _pingServer.UpdateAgentFromConfig(agentConfig);
            }
            catch (Exception ex)
            {
                ExceptionHandler.FindAssistant(ex);
            }
        }

        /// <summary>
        /// Outside the service, moves the contents of the legacy roaming folder into the current
        /// data folder, creating that folder if needed. The legacy folder is then deleted
        /// recursively, so the migration happens only once.
        /// </summary>
        private void MigrateLegacyDataFolder()
        {
            if (!DataPaths.IsService)
            {
                string legacyFolder = DataPaths.GetRoamingDataPath();
                string dataFolder = DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false);
                if (Directory.Exists(legacyFolder))
                {
                    if (!Directory.Exists(dataFolder))
                        Directory.CreateDirectory(dataFolder);

                    var source = new DirectoryInfo(legacyFolder);
                    var target = new DirectoryInfo(dataFolder);
                    DataPaths.MoveContentsTo(source, target);
                    source.Delete(true);
                }
            }
        }

        /// <summary>
        /// The logger is built on first use. It writes Info and above from all loggers to one file
        /// target, and because it uses its own LogFactory, NLog's global configuration is left
        /// untouched.
        /// </summary>
        public static NLog.ILogger Logger => _logger.Value;

        private static Lazy<NLog.ILogger> _logger = new Lazy<NLog.ILogger>(() =>
        {
#pragma warning disable 618
            var config = new LoggingConfiguration { DefaultCultureInfo = CultureInfo.InvariantCulture };
            var debugTarget = NLogFileTarget;
            config.AddTarget(debugTarget);
            config.LoggingRules.Add(new LoggingRule("*", Info, debugTarget));

            return new LogFactory(config).GetLogger("*");
#pragma warning restore 618
        });

        public static NLog.Targets.FileTarget NLogFileTarget => _nlogFileTarget.Value;

        /// <summary>
        /// Rolls the log file over above 1,000,000 bytes, keeping 3 archives with rolling numbers.
        /// Each line has a UTC timestamp with offset, the thread id, the logger name, the message
        /// and, when present, the full exception text.
        /// </summary>
        private static Lazy<NLog.Targets.FileTarget> _nlogFileTarget = new Lazy<NLog.Targets.FileTarget>(() =>
        {
            var file = DataPaths.GetLogFilePath(DataPaths.SelectionType.Auto);
            var target = new NLog.Targets.FileTarget
            {
                Name = "LOG_FILE",
                FileName = file,
                ArchiveAboveSize = 1000000,
                MaxArchiveFiles = 3,
                ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling,
                Layout = "${date:universalTime=true:format=[yyyy-MM-dd HH\\:mm\\:ss zzz]} ${threadid}|${logger}|${message}${onexception:EXCEPTION OCCURRED\\:${exception:format=ToString}}"
            };
            return target;
        });

        /// <summary>
        /// Constructor failures are swallowed, so ExceptionHandler can be null. The startup catch
        /// in Application_Startup checks for that before using it.
        /// </summary>
        private static Lazy<XmlFileList> _exceptionHandler = new Lazy<XmlFileList>(() =>
                                                             {
                                                                 XmlFileList ex = null;
                                                                 try
                                                                 {
                                                                     ex = new XmlFileList();
                                                                 }
                                                                 catch
                                                                 {
                                                                 }

                                                                 return ex;
                                                             });
        public static XmlFileList ExceptionHandler => _exceptionHandler.Value;

        private static string _machineMD5;

        public static string MachineMD5
        {
            get
            {
                // The first non-null machine ID is cached. A null result is not stored, so the
                // next read asks StoreList again; two threads reading for the first time can each
                // call GetMachineId.
                var md5Cpf = _machineMD5;
                if (md5Cpf == null)
                {
                    md5Cpf = StoreList.GetMachineId();
                    _machineMD5 = md5Cpf;
                }


                return md5Cpf;
            }
        }

        /// <summary>
        /// Set only in Application_Startup_Inner, for the LocalService and Client modes, from
        /// whether the service came up within the remoting timeout.
        /// </summary>
        public static bool ServiceIsRunning { get; private set; }

        /// <summary>
        /// Serializes an exception raised on the server so it can be passed to the remote client.
        /// </summary>
        /// <param name="ex">The exception encountered on the server</param>
        /// <returns>The serialized json of the exception for the remote client</returns>
        private string FormatServerException(Exception ex)
        {
            // Capturing the system state is best effort: if it fails, the bundle is sent without
            // it. The boundary flag tells the receiving side the exception crossed the remoting
            // boundary, and the JSON is written without indentation.
            ExceptionBundle exceptionBundle = new ExceptionBundle(ex);
            try
            {
                exceptionBundle.SetSystemState(new ReferenceStack());
            }
            catch
            {
            }

            exceptionBundle.WasServiceBoundaryException = true;
            return exceptionBundle.ToJson(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Recreates an exception from its serialized form received from the remote side.
        /// </summary>
        /// <param name="serializedException"></param>
        /// <returns></returns>
        private Exception ParseServerException(string serializedException)
        {
            // This message is used only if the bundle cannot be read; otherwise it is replaced by
            // the bundle's short display message.
            string shortMessage = "(Error occurred in remote client)";
            ClientScope clientException = new ClientScope(shortMessage, serializedException);
            try
            {
                shortMessage = clientException.Bundle.ShortDisplayMessage;
                try
                {
                    // Type.GetType resolves a name that is not assembly-qualified only in the
                    // calling assembly and the core library. For other names it returns null, and
                    // the ClientScope is returned.
                    Type exceptionType = Type.GetType(clientException.Bundle.ExceptionType);
                    if (exceptionType != null)
                    {
                        // The original exception type is recreated only if it has a (string,
                        // ClientScope) constructor. For example, InvalidOperationException has
                        // none, so the ClientScope itself is returned.
                        var exctwoParmConstructorInfo = exceptionType.GetConstructor(new[] { typeof(string), typeof(ClientScope) });
                        if (exctwoParmConstructorInfo != null)
                            return (Exception)exctwoParmConstructorInfo.Invoke(new object[] { shortMessage, clientException });
                    }

                    return clientException;
                }
                catch
                {
                    return clientException;
                }
            }
            catch
            {
                return clientException;
            }
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);

        public static bool IsShuttingDown
        {
            get
            {
                try
                {
                    // Assigning the shutdown mode to itself changes nothing when it succeeds. Any
                    // exception, including one from a null Application.Current, is taken to mean
                    // shutdown.
                    Application.Current.ShutdownMode = Application.Current.ShutdownMode;
                }
                catch (Exception)
                {
                    return true;
                }

                return false;
            }
        }

        public static bool ApplicationIsActivated
        {
            get
            {
                // A null handle means no window is in the foreground at all.
                var activatedHandle = GetForegroundWindow();
                if (activatedHandle == System.IntPtr.Zero)
                {
                    return false;       // No window is currently activated
                }

                var procId = Process.GetCurrentProcess().Id;
                GetWindowThreadProcessId(activatedHandle, out int activeProcId);

                // True only when the foreground window belongs to this process.
                return activeProcId == procId;
            }
        }

        public static AppArguments AppArguments
        {
            get
            {
                // The command line is parsed on the first read and the result cached; the field is
                // written back on every read, with the same value once it is set.
                var appArgs = _appArguments;
                if (appArgs == null)
                {
                    appArgs = AppArguments.Parse();
                }
                _appArguments = appArgs;
                return appArgs;
            }
        }
        private static AppArguments _appArguments;

        private string SerializeException(Exception ex)
        {
            // Json.NET serializes the exception through its ISerializable data.
            // Application_Startup uses this for StartupException.json.
            return JsonConvert.SerializeObject(ex);
        }

        private void ShowMainWindow()
        {
            // The theme is set before the window is created, so the new window opens with it.
            ThemeManager.AreNativeThemesEnabled = true;
            ThemeManager.CurrentTheme = ((ThemeName)8).ToString();
            _mainWindow = new IxdaRex.WPF.MainWindow();
            _mainWindow.Show();
        }

        private void ConfigureExceptionLogging()
        {
            // The three calls give the shared logger to the exception handler.
            ExceptionHandler.FreeSelection(Logger);
            ExceptionHandler.FormatImage(Logger);
            ExceptionHandler.SaveTextFile(Logger);
        }

        private string[] GetConnectionDebugInfo()
        {
            // Runs the async work on the thread pool and blocks until it finishes. Because its
            // continuations do not resume on the caller's context, blocking from the UI thread
            // cannot deadlock waiting for that thread.
            return Task.Run<string[]>(GetConnectionDebugInfoAsync).GetAwaiter().GetResult();
        }

        private async Task<string[]> GetConnectionDebugInfoAsync()
        {
            var settings = Settings.GetServerSettings().CloudServerSettings;
            var cloudStatus = GetCloudConnectStatus(settings);
            var sentinelStatus = GetSentinelStatus(settings);
            // Both queries start before the wait, so they run concurrently. Their lines are then
            // joined, CloudConnect first.
            await Task.WhenAll(new[] { cloudStatus, sentinelStatus });
            return cloudStatus.Result.Concat(sentinelStatus.Result).ToArray();
        }

        private async Task<IEnumerable<string>> GetCloudConnectStatus(CloudServerSettings settings)
        {
            var magnetoStatus = new List<string>();
            try
            {
                // When CloudConnect is off, the list holds only "CloudConnect Enabled: False".
                // When it is on, the URL, state, error, session count and one line per sentinel
                // follow.
                var isEnabled = await _pingServer.IsMagnetoEnabledAsync();
                magnetoStatus.Add(string.Format(CultureInfo.InvariantCulture, "CloudConnect Enabled: {0}", isEnabled));
                if (!isEnabled)
                    return magnetoStatus;

                magnetoStatus.Add(string.Format(CultureInfo.InvariantCulture, "CloudConnect Url: {0}", settings.MagnetoConfigProtocolUrl));
                var info = await _pingServer.GetMagnetoConnectionInfo();
                magnetoStatus.Add(string.Format(CultureInfo.InvariantCulture, "CloudConnect State: {0}", info.ConnectionState));
                magnetoStatus.Add(!string.IsNullOrEmpty(info.LastConnectionErrorMessage)
                                      ? string.Format(CultureInfo.InvariantCulture, "CloudConnect Error: {0}", info.LastConnectionErrorMessage)
                                      : "CloudConnect Error: (none)");

                magnetoStatus.Add(info.OpenMagnetoSessions == 0
                                      ? "CloudConnect session(s): (none)"
                                      : $"CloudConnect session(s): Open {info.OpenMagnetoSessions}");

                var sentinels = await _pingServer.GetSentinels();
                if (sentinels != null)
                    magnetoStatus.AddRange(sentinels.Select(sentinel => sentinel.GetDebugInfoString()));
            }
            catch (Exception ex)
            {
                // A failure adds one explanatory line and keeps the lines collected before it.
                magnetoStatus.Add(string.Format(CultureInfo.InvariantCulture, "CloudConnect details could not be loaded due to an exception:\n{0}", ex.Message));
            }

            return magnetoStatus;
        }

        private async Task<IEnumerable<string>> GetSentinelStatus(CloudServerSettings settings)
        {
            var sentinelStatus = new List<string>();
            try
            {
                // Nothing is added while the sentinel is off. When it is on, the first line is the
                // unlabelled config URL, followed by the state, error and session lines.
                var sEnabled = await _pingServer.IsSentinelEnabledAsync();
                if (sEnabled)
                {
                    var info = await _pingServer.GetSentinelConnectionInfo();
                    sentinelStatus.Add(settings.MagnetoConfigProtocolUrl);
                    sentinelStatus.Add(string.Format(CultureInfo.InvariantCulture, "SENTINEL State: {0}", info.ConnectionState));
                    sentinelStatus.Add(!string.IsNullOrEmpty(info.LastConnectionErrorMessage)
                                          ? string.Format(CultureInfo.InvariantCulture, "SENTINEL Error: {0}", info.LastConnectionErrorMessage)
                                          : "SENTINEL Error: (none)");
                    sentinelStatus.Add(info.OpenSentinelSessions == 0
                                        ? "SENTINEL session(s): (none)"
                                        : string.Format(CultureInfo.InvariantCulture, "SENTINEL session(s): Open {0}", info.OpenSentinelSessions));
                }
            }
            catch (Exception ex)
            {
                sentinelStatus.Add(string.Format(CultureInfo.InvariantCulture, "Sentinel details could not be loaded due to an exception:\n{0}", ex.Message));
            }

            return sentinelStatus;
        }

        /// <summary>
        /// This is an async void startup handler. It sets up the product info and logging, checks
        /// the protocol URL, lets ConfigManager decide whether to exit, shows the window if needed
        /// and then runs Application_Startup_Inner. Any exception that escapes is reported or,
        /// failing that, logged, written to file and shown, and the application then shuts down.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                CoreLib.FileInvoker.QuoteDrive(new DeploymentResolver());
                CoreLib.IconHelper.DebugScript = FileInvoker.ProductInfo.ProductOS.ToString();
                ConfigureExceptionLogging();

                if (!string.IsNullOrEmpty(AppArguments.IxdaRexProtocolUrl))
                {
                    bool isUnknownUrl = false;
                    try
                    {
                        var uri = new Uri(AppArguments.IxdaRexProtocolUrl);
                        // A URL is unknown if it cannot be parsed or its host is none of the three
                        // listed; the user is warned, and startup continues.
                        isUnknownUrl = !new[]
                                         {
                                             "authlink.example",
                                             "authlink-beta.example",
                                             "cloudconnect.example"
                                         }
                                         .Contains(uri.Host);

                    }
                    catch (Exception)
                    {
                        isUnknownUrl = true;
                    }

                    if (isUnknownUrl)
                    {
                        var result = MessageBox.Show("The URL specified on the command line was not recognized: " + AppArguments.IxdaRexProtocolUrl);
                    }
                }

                var shouldShutdown = false;
                try
                {
                    // A true result from ConfigManager asks the application to shut down cleanly
                    // with exit code 0.
                    shouldShutdown = await ConfigManager.QuoteDrive(GetExistingClientKey, GetCanonicalUrl);
                }
                catch (Exception exHandledInFormatter)
                {
                    if (AppArguments.FromInstaller)
                    {
                        // An exception, but we came from the installer, just close the app without prompting
                        Application.Current.Shutdown(5000);
                        return;
                    }

                    var cloudConnectException = exHandledInFormatter.FindException<CloudConnectException>();
                    var licenseApplyException = exHandledInFormatter.FindException<ApplyLicenseException>();

                    // Exceptions that contain a CloudConnectException or an ApplyLicenseException
                    // are not reported here; all others go to the exception handler.
                    if (cloudConnectException == null && licenseApplyException == null)
                    {
                        ExceptionHandler.SearchBookmark(exHandledInFormatter);
                    }
                }

                if (shouldShutdown)
                {
                    Application.Current.Shutdown(0);
                    return;
                }

                // The window is shown before Application_Startup_Inner, because that method hands
                // it the connection. It is not shown for the service or for any service command.
                if (AppArguments.EngineMode != AppArguments.EngineModeValue.Service && AppArguments.ServiceCommand == AppArguments.ActionVerb.None)
                {
                    ShowMainWindow();
                }

                await Application_Startup_Inner(sender, e);
            }
            catch (Exception ex)
            {
                bool handled = false;
                if (ExceptionHandler != null)
                {
                    try
                    {
                        ExceptionHandler.SearchBookmark(ex);
                        handled = true;
                    }
                    catch
                    {
                    }
                }

                // Fallbacks used only when the exception handler could not take the exception: the
                // logger, then a JSON file in the local data folder, then the console and a
                // message box. Each step that fails is itself caught.
                if (!handled)
                {
                    try
                    {
                        Logger.Error("Unhandled exception during startup: " + ex.Message);
                    }
                    catch
                    {
                        Console.WriteLine("Unable to log the startup exception.");
                    }

                    try
                    {
                        File.WriteAllText(Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto), "StartupException.json"), SerializeException(ex));
                        Logger.Error("Startup exception written to file: " + ex.Message);
                    }
                    catch
                    {
                        Console.WriteLine("Unable to write the startup exception to a file.");
                    }

                    Console.WriteLine(string.Concat("Startup failed: ", ex.Message, Environment.NewLine));
                    var messageResult = MessageBox.Show(string.Concat("An error occurred while starting the application: ", ex.Message, Environment.NewLine, Environment.NewLine, "The application will now close."), "Startup Error");
                }

                // Shutdown runs after any startup exception, whether or not it was reported.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The rest of the start: licence stores and registry, a service command of the command
        /// line, the service itself, or the engine the main window works with (in this process, in
        /// the Windows service, or in a launcher on loopback), the client alert actions, the
        /// protocol URL, and the main window brought forward.
        /// </summary>
        private async Task Application_Startup_Inner(object sender, StartupEventArgs e)
        {
            // Both steps run before the service commands, so the licence servers and the tool
            // entries are handled in every mode.
            RegisterLicenseServers();
            ViewPackage();

            // Install and update, and uninstall, call the matching ToolbarLoader routine and exit
            // with code 0.
            switch (AppArguments.ServiceCommand)
            {
                case AppArguments.ActionVerb.InstallService:
                case AppArguments.ActionVerb.UpdateService:
                    ToolbarLoader.SaveServer();
                    Shutdown(0);
                    return;
                case AppArguments.ActionVerb.UninstallService:
                    ToolbarLoader.GenerateEditor();
                    Shutdown(0);
                    return;
                case AppArguments.ActionVerb.RegServer:
                case AppArguments.ActionVerb.UnRegServer:
                    // Nothing in the program registers a server for these; the process only ends.
                    Shutdown(0);
                    return;
            }

            if (AppArguments.EngineMode == AppArguments.EngineModeValue.Service)
            {
                // The service runs off the UI thread, since stopping it queues the shutdown on
                // this dispatcher.
                RunningAsWindowsService = true;
                // Stopping the service queues the shutdown on this dispatcher, so awaiting the
                // service's completion here leaves that dispatcher free to process it.
                await Task.Run(ToolbarLoader.DeleteVector);
                return;
            }

            MigrateLegacyDataFolder();
            // Settings, the remoting exception formatters and the remoting timeout, in every mode;
            // in BuiltInRemote the service host started in this process loads them (PrepareServer).
            if (AppArguments.EngineMode != AppArguments.EngineModeValue.BuiltInRemote)
                QuoteDrive(ExceptionHandler);

            var mode = AppArguments.EngineMode;
            // Auto becomes LocalService when ToolbarLoader.ResolveBitmap reports true, and BuiltIn
            // otherwise.
            if (mode == AppArguments.EngineModeValue.Auto)
                mode = ToolbarLoader.ResolveBitmap() ? AppArguments.EngineModeValue.LocalService : AppArguments.EngineModeValue.BuiltIn;

            ServerConnection connection = null;
            var serviceConnected = false;
            if (mode == AppArguments.EngineModeValue.LocalService || mode == AppArguments.EngineModeValue.Client)
            {
                // A local service that does not come up leaves the engine to this process; a
                // client waits for the service whatever happens.
                ServiceIsRunning = ToolbarLoader.FreeSelection(Remoting.Globals.Timeout);
                // For example, in LocalService mode with a service that did not start, the
                // connection stays null and the engine is built in this process below. In Client
                // mode the connection is attempted anyway.
                if (ServiceIsRunning || mode == AppArguments.EngineModeValue.Client)
                {
                    // Connects over loopback to the service's port. serviceConnected tells the
                    // main window that the engine runs in the service.
                    connection = await WindowLayout.AllocateFile(IPAddress.Loopback.ToString(), ToolbarLoader.qg, false);
                    serviceConnected = true;
                }
            }
            else if (mode == AppArguments.EngineModeValue.BuiltInRemote)
            {
                // BuiltInRemote gets its connection from the launcher thread started by
                // StartLauncherConnection.
                StartLauncherConnection(out connection);
            }

            // This is reached in BuiltIn mode, in LocalService mode when the service is not up, or
            // when the launcher returned no connection. The engine is then built here, connected
            // to without a transport, and the script debug window is attached once the screen
            // service exists.
            if (connection == null)
            {
                FindAction(ExceptionHandler, false, out var licenseService);
                connection = await ServerConnection.Create(null, _pingServer, licenseService, _alertSystem, _screenService);
                FreeSelection(ExceptionHandler);
            }

            // Client actions are registered on the connection's objects, whether those live in
            // this process or behind the remote connection.
            RegisterClientAlertActions(connection.PingServer, connection.LicenseService, connection.AlertSystem, ExceptionHandler);
            _mainWindow.SetConnection(connection, serviceConnected);
            ProcessProtocolUrl(connection);
            // The short delay lets the window finish showing before JoinMenuItem brings it
            // forward.
            await ActivateMainWindowAsync();
        }

        private async Task ActivateMainWindowAsync()
        {
            await Task.Delay(100);
            _mainWindow.JoinMenuItem();
        }

        private void ProcessProtocolUrl(ServerConnection serverClient)
        {
            if (string.IsNullOrEmpty(AppArguments.IxdaRexProtocolUrl)) return;
            // Only an absolute URI is processed. The handling runs through
            // XmlFileOptionsSymbolDictionary.QuoteDrive without being awaited, and errors are
            // wrapped with the URL and reported.
            if (!Uri.TryCreate(AppArguments.IxdaRexProtocolUrl, UriKind.Absolute, out Uri powerUpUrl)) return;

            XmlFileOptionsSymbolDictionary.QuoteDrive(HandleProtocolUrlAsync(serverClient, powerUpUrl),
                ex => ExceptionHandler.FindAssistant(new Exception("Unable to process the protocol URL: " + AppArguments.IxdaRexProtocolUrl, ex)));
        }

        private async Task HandleProtocolUrlAsync(ServerConnection serverClient, Uri powerUpUrl)
        {
            // Waits one second before acting on the URL. The first host handles a power-up link
            // through the licence service, the second gives a direct-connect URL to the ping
            // server, and any other host is ignored.
            await Task.Delay(TimeSpan.FromSeconds(1));
            if (powerUpUrl.Host.Equals("authlink.example"))
            {
                // PowerUp URL
                var license = await serverClient.LicenseService.HandlePowerUpUrl(powerUpUrl);
            }
            else if (powerUpUrl.Host.Equals("cloudconnect.example") && _pingServer == null)
            {
                // An engine built in this process took the link already (ApplyProtocolUrl).
                // Direct connect
                serverClient.PingServer.UseMagHubConfigUrl(powerUpUrl.ToString(), false);
            }
        }

        /// <summary>
        /// Starts a background STA thread that connects to the local launcher service
        /// and stops the launcher connection when the application exits.
        /// </summary>
        private void StartLauncherConnection(out ServerConnection serverClient)
        {
            // Signalled once the launcher connection attempt has returned, so the caller can read
            // the result.
            var connected = new ManualResetEvent(false);
            ServerConnection connection = null;
            ToolbarLoader launcher = null;

            var thread = new Thread(() =>
            {
                // The thread gets its own dispatcher and synchronization context, so the
                // launcher's awaits resume on this thread and not on the UI thread.
                SynchronizationContext.SetSynchronizationContext(
                  new System.Windows.Threading.DispatcherSynchronizationContext(
                    System.Windows.Threading.Dispatcher.CurrentDispatcher));

                launcher = new ToolbarLoader(false);
                launcher.ClearMenuItem(true);

                // Blocks this thread until the loopback connection on port 9637 is made.
                connection = WindowLayout.AllocateFile(IPAddress.Loopback.ToString(), 9637, true).Result;
                connected.Set();

                // Dispatcher.Run keeps the thread pumping messages for the launcher until its
                // dispatcher is shut down.
                System.Windows.Threading.Dispatcher.Run();
            })
            {
                Name = "NetworkPresenceConnection"
            };
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive after the application
            // exits.
            thread.IsBackground = true;
            thread.Start();

            // The caller waits here until the connection has been assigned.
            connected.WaitOne();
            serverClient = connection;

            // On application exit, the launcher is stopped with
            // SolutionManagerSymbolDictionary.colorInstance.
            Exit += (s, e) =>
            {
                var stopped = launcher.Stop(SolutionManagerSymbolDictionary.colorInstance);
            };
        }

        /// <summary>
        /// Disposes the ping server and the licence service when the application exits.
        /// </summary>
        public void Application_Shutdown(object sender, ExitEventArgs e)
        {
            DisableDatabase();
        }

        /// <summary>
        /// The four pending states get short texts ending in "..."; any other status uses its enum
        /// name, so Running gives "Running".
        /// </summary>
        internal static string HidePath(ServiceControllerStatus status)
        {
            if (status == ServiceControllerStatus.StartPending)
                return "Starting...";
            if (status == ServiceControllerStatus.StopPending)
                return "Stopping...";
            if (status == ServiceControllerStatus.ContinuePending)
                return "Continuing...";
            if (status == ServiceControllerStatus.PausePending)
                return "Pausing...";
            return status.ToString();
        }
    }
}
