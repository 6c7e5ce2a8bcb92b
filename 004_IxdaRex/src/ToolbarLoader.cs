/*
 * A Topshelf service control hosts a TCP server in the process and publishes it through
 * ServerInvoker. Start runs PrepareServer, then StartServer, then CreateServiceMutex, in that
 * order. ClearMenuItem runs the same sequence on a port chosen by its flag. Stop undoes the work
 * with each step in its own try, so one failure does not skip the later steps. The global named
 * mutex lets other processes detect a running service through ResolveBitmap. Static helpers run
 * the Topshelf host, uninstall it, migrate settings, launch external programs and wait for the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;
using CoreLib;
using Assembly = System.Reflection.Assembly;
using Process = System.Diagnostics.Process;
using Remoting;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Topshelf;
using Topshelf.HostConfigurators;
using Seldevel.Common;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.ServiceProcess;

namespace IxdaRex
{
    public class ToolbarLoader : ServiceControl
    {
        /// <summary>
        /// StartServer creates this before it hands HandleExceptionBundle to the error handler, so
        /// the handler always finds it set.
        /// </summary>
        AspectProvider aspectProvider;
        /// <summary>
        /// StartServer sets this to the started server and also stores it in
        /// ServerInvoker.Transport. Stop disposes it when it is not null.
        /// </summary>
        IServerTransport transport;
        /// <summary>
        /// CreateServiceMutex creates this and Stop releases it.
        /// </summary>
        System.Threading.Mutex serviceMutex;
        /// <summary>
        /// The "Global\" prefix puts the name in the machine-wide kernel namespace, so processes in
        /// other sessions see the same mutex. ResolveBitmap probes this same name.
        /// </summary>
        const string ServiceMutexName = "Global\\IxdaRex_Service";
        /// <summary>
        /// Start listens on this port, and so does ClearMenuItem when its flag is false.
        /// </summary>
        public const int qg = 9636;
        /// <summary>
        /// ClearMenuItem listens on this port by default.
        /// </summary>
        public const int nextAddress = 9637;
        /// <summary>
        /// Holds the enum's default value until OnLicenseApplied first stores a mode. It is
        /// compared on each later license change.
        /// </summary>
        private LicenseStatusMode lastLicenseMode;
        public const string qi = "IxdaRex5";
        /// <summary>
        /// Lazy, so the XmlFileList is built on the first use of ErrorHandler and not before.
        /// </summary>
        readonly Lazy<XmlFileList> errorHandler;
        /// <summary>
        /// Static, so it covers the whole process. Every constructor sets it to true and no shown
        /// code resets it.
        /// </summary>
        private static bool isRunningAsService;

        public ToolbarLoader() : this(true)
        {
        }


        /// <summary>
        /// Any failure in configuring error handling or in RemoteHelper.Init is logged and passed
        /// to the error handler instead of being thrown, so construction always completes. The
        /// parameterless constructor passes true.
        /// </summary>
        public ToolbarLoader(bool initializeErrorHandling)
        {
            errorHandler = new Lazy<XmlFileList>(() => new XmlFileList());

            IsRunningAsService = true;
            Log.Info(Strings.PublishGroup79 + FileInvoker.ProductInfo.AboutInfo.FullVersion);

            try
            {
                if (initializeErrorHandling)
                    ConfigureErrorHandler();

                RemoteHelper.Init(ConstructType.IxdaRexService);
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup92);
                ErrorHandler.FindAssistant(ex);
            }

            Log.Info(Strings.PublishGroup95);
        }

        private XmlFileList ErrorHandler => errorHandler.Value;

        /// <summary>
        /// Built on first use of Log. The rule sends events at Info level and above to the file
        /// target that ServerInvoker supplies. ThrowExceptions makes NLog errors throw to the
        /// caller instead of being ignored.
        /// </summary>
        private static Lazy<LogFactory> logFactory = new Lazy<LogFactory>(() =>
        {
            var config = new LoggingConfiguration();
            var fileTarget = ServerInvoker.NLogFileTarget;
            config.AddTarget(ServerInvoker.NLogFileTarget);
            config.LoggingRules.Add(new LoggingRule(Strings.PublishGroup69, LogLevel.Info, fileTarget));

            var factory = new LogFactory(config) { ThrowExceptions = true };
            // Applies the new configuration to any loggers already created from this factory.
            factory.ReconfigExistingLoggers();
            return factory;
        });
        private static Lazy<Logger> logger = new Lazy<Logger>(() => ServiceLogFactory.GetLogger(Strings.PublishGroup82));

        private static LogFactory ServiceLogFactory => logFactory.Value;

        private static Logger Log => logger.Value;

        public static bool IsRunningAsService { get => isRunningAsService; private set => isRunningAsService = value; }

        private void ConfigureErrorHandler()
        {
            ErrorHandler.FreeSelection(Log);
            ErrorHandler.FormatImage(Log);
            ErrorHandler.SaveTextFile(Log);
        }

        /// <summary>
        /// The publish runs on the thread pool so the error handler does not wait on the transport.
        /// The returned task completes when PublishGroup returns.
        /// </summary>
        private Task HandleExceptionBundle(ExceptionBundle bundle)
        {
            return Task.Run(() => this.aspectProvider.PublishGroup(bundle));
        }

        void StartServer(int port)
        {
            var invoker = ServerInvoker.Current;
            var server = new BasicTcpServer(new APIInfo(Strings.PublishGroup72, 1, 1), FileInvoker.ProductInfo.AboutInfo.FullVersion);
            server.Start(port);
            this.transport = server;
            transport.ContextExceptionEvent += OnContextException;
            transport.MessageReceivedEvent += OnMessageReceived;
            transport.ClientConnectionStartedEvent += OnClientConnectionStarted;
            transport.ClientConnectedEvent += OnClientConnected;
            transport.ClientDisconnectedEvent += OnClientDisconnected;
            ServerInvoker.Transport = transport;

            this.aspectProvider = new AspectProvider(transport);

            ErrorHandler.ExternalExceptionBundlerHandler = HandleExceptionBundle;
            // Screenshots are turned off for exception reports produced by the service.
            ErrorHandler.CreateScreenshots = false;

            invoker.FindAction(ErrorHandler, true, out var licenseLoader);

            // The current license is applied at once. Subscribing afterwards sends every later
            // change through the same handler, so lastLicenseMode is set before the first event
            // arrives.
            OnLicenseApplied(licenseLoader.GetCurrent());
            licenseLoader.LicenseApplied += OnLicenseApplied;

            Log.Info(Strings.PublishGroup75);
            Log.Info(Strings.PublishGroup78 + FileInvoker.ProductInfo.AppDataFolder);
        }

        private void OnClientConnectionStarted(ClientInfo client)
        {
            // The lambda form makes NLog format the message only when Info logging is enabled.
            Log.Info(() => string.Format(Strings.PublishGroup73, client.EndPoint));
        }

        private void OnClientConnected(ClientInfo client)
        {
            Log.Info(() => string.Format(Strings.PublishGroup74, client.ID, client.EndPoint));
        }

        private void OnClientDisconnected(ClientInfo client)
        {
            // Any exception thrown while logging a disconnect is swallowed, so the transport's
            // event raising is not interrupted.
            try
            {
                Log.Info(() => string.Format(Strings.PublishGroup71, client.ID, client.EndPoint));
            }
            catch { }
        }

        /// <summary>
        /// The key is logged masked. Client listening stops and SaveTextFile runs only when the
        /// mode changes between two modes that are both not Unlicensed. A change into or out of
        /// Unlicensed only updates the stored mode.
        /// </summary>
        private void OnLicenseApplied(ILicense license)
        {
            string message = string.Format(Strings.PublishGroup70, MaskLicenseKey(Convert.ToString(license.LicenseKeyCode)), license.EffectiveMode.ToString());
            Log.Info(message);

            if (lastLicenseMode != license.EffectiveMode)
            {
                if (license.EffectiveMode != LicenseStatusMode.Unlicensed && lastLicenseMode != LicenseStatusMode.Unlicensed)
                {
                    // The null-conditional skips the stop when no transport has been published
                    // yet.
                    ServerInvoker.Transport?.StopListeningForClients();
                    SaveTextFile();
                    Log.Info(Strings.PublishGroup81);
                }
            }

            // The mode is stored after the comparison, so the next call compares against this
            // license.
            lastLicenseMode = license.EffectiveMode;
        }

        /// <summary>
        /// Keeps only the last four characters. For example, "ABCD1234" becomes "****1234". A null
        /// key, an empty key or one of four characters or fewer becomes just "****".
        /// </summary>
        private static string MaskLicenseKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length <= 4)
                return "****";
            return "****" + key.Substring(key.Length - 4);
        }

        private void OnContextException(object sender, Exception exception)
        {
            Log.Error(exception, Strings.PublishGroup83);
        }

        private void OnMessageReceived(ClientInfo client, Message message)
        {
        }

        /// <summary>
        /// Start and ClearMenuItem both call this immediately before StartServer.
        /// </summary>
        void PrepareServer()
        {
            Log.Info(Strings.PublishGroup84);
            ServerInvoker.Current.QuoteDrive(ErrorHandler);

            Log.Info(Strings.PublishGroup87);
        }

        /// <summary>
        /// Default true listens on nextAddress (9637), and false listens on qg (9636). Unlike
        /// Start, it does not log the start message.
        /// </summary>
        public void ClearMenuItem(bool useAlternatePort = true)
        {
            PrepareServer();
            StartServer(useAlternatePort ? nextAddress : qg);
            CreateServiceMutex();
        }

        public bool Start(HostControl hostControl)
        {
            Log.Info(Strings.PublishGroup88);
            PrepareServer();
            StartServer(qg);
            CreateServiceMutex();
            // Returns true even when the mutex could not be created, because CreateServiceMutex
            // catches and logs that failure.
            return true;
        }

        private void CreateServiceMutex()
        {
            try
            {
                // Granting full control to the Everyone SID lets processes under other accounts
                // open the mutex, which ResolveBitmap depends on.
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var security = new MutexSecurity();
                security.AddAccessRule(new MutexAccessRule(everyone, MutexRights.FullControl, AccessControlType.Allow));
                // The thread owns the mutex only when this call creates it. createdNew is not
                // checked.
                serviceMutex = System.Threading.MutexAcl.Create(true, ServiceMutexName, out var createdNew, security);

                Log.Info(Strings.PublishGroup90);
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup91);
            }
        }

        /// <summary>
        /// Teardown runs in this order: the database and error handler, then the transport, then
        /// application shutdown, then the mutex. Returns true in every case, so Topshelf sees the
        /// stop as successful.
        /// </summary>
        public bool Stop(HostControl hostControl)
        {
            try
            {
                ServerInvoker.Current.DisableDatabase();
                ErrorHandler.QuoteBookmark();
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup93);
            }

            try
            {
                if (transport != null)
                {
                    transport.Dispose();
                    Log.Info(Strings.PublishGroup96);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup97);
            }

            try
            {
                // InvokeAsync queues Shutdown on the dispatcher thread and returns without waiting
                // for it to run.
                ServerInvoker.Current.Dispatcher.InvokeAsync(() => ServerInvoker.Current.Shutdown());
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup98);
            }

            try
            {
                serviceMutex?.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Log.Error(ex, Strings.PublishGroup99);
            }

            return true;
        }

        /// <summary>
        /// True while any process holds a handle to the service mutex, as the running service does
        /// after CreateServiceMutex.
        /// </summary>
        public static bool ResolveBitmap()
        {
            return System.Threading.Mutex.TryOpenExisting(ServiceMutexName, out _);
        }

        /// <summary>
        /// Runs two independent stages, and any exception in either one is swallowed. The first
        /// stage copies registry data from the user key to the local-machine key only when the
        /// upgrade path it reads has a non-blank LicenseKey.
        /// </summary>
        static void MigrateSettings()
        {
            try
            {
                using (RegistryKey oldKey = DatabaseScope.OpenUserKey())
                {
                    using (RegistryKey newKey = DatabaseScope.OpenLocalMachine())
                    {
                        var upgrade = new DiskType();
                        FunctionQueue upgradePath = upgrade.QuoteDrive(oldKey);
                        if (!string.IsNullOrWhiteSpace(upgradePath?.LicenseKey))
                            upgrade.PublishGroup(upgradePath, newKey, false);
                    }
                }
            }
            catch { }

            try
            {
                const string WindowBin = "Window.bin";
                const string ErrorLog = "IxdaRexErrorCatcher.log";

                var files = new TreeNodeDictionary<string[], string[]>(new string[] { WindowBin, ErrorLog }, new string[] { ClientInvoker.DatabaseFile, ClientInvoker.OldDatabaseFilename, "plugins.db" });
                var fileNames = new List<string>();
                fileNames.AddRange(files.Settings);
                // The database files join the list only when this check on the two AppData paths
                // returns true.
                if (VectorSerializer.PublishGroup(DataPaths.GetDataPath(DataPaths.SelectionType.AppData, true), DataPaths.GetDataPath(DataPaths.SelectionType.AppData, false)))
                    fileNames.AddRange(files.DB);

                string sourceFolder = DataPaths.GetLocalDataPath(DataPaths.SelectionType.AppData);
                string targetFolder = DataPaths.GetLocalDataPath(DataPaths.SelectionType.ProgramData);

                // The file stage stops early in three cases: when no listed item exists in the
                // source, when any listed item already exists in the target, or when the check on
                // the two folders returns true. So files are never merged into a partly filled
                // target.
                if (!fileNames.Select(fileName => Path.Combine(sourceFolder, fileName)).Any(PathExists))
                    return;
                if (fileNames.Select(fileName => Path.Combine(targetFolder, fileName)).Any(PathExists))
                    return;
                if (VectorSerializer.PublishGroup(sourceFolder, targetFolder))
                    return;

                fileNames.ForEach(fileName =>
                {
                    try
                    {
                        string source = Path.Combine(sourceFolder, fileName);
                        string target = Path.Combine(targetFolder, fileName);
                        if (File.Exists(source))
                        {
                            try
                            {
                                // If the move throws, the file is copied instead. A failure on one
                                // file is swallowed and the other files are still tried.
                                File.Move(source, target);
                            }
                            catch
                            {
                                File.Copy(source, target);
                            }
                        }
                    }
                    catch { }
                });
            }
            catch { }
        }

        /// <summary>
        /// Counts a directory as well as a file, so a folder with a listed name also blocks or
        /// starts migration.
        /// </summary>
        static bool PathExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// HostFactory.Run parses the process command line, runs the host until it exits, and
        /// returns Topshelf's exit code. Any code other than Ok is logged.
        /// </summary>
        public static void DeleteVector()
        {
            TopshelfExitCode exitCode = HostFactory.Run(host =>
            {
                // The switches that put the program in Service mode are declared, so Topshelf
                // accepts them (-EngineMode:Service, -embedding).
                host.AddCommandLineDefinition("EngineMode", value => { });
                host.AddCommandLineDefinition("embedding", value => { });
                host.ApplyCommandLine();
                ConfigureHost(host);
            });

            if (exitCode != TopshelfExitCode.Ok)
                Log.Error(string.Format(Strings.PublishGroup38, Strings.PublishGroup49, exitCode));
        }

        /// <summary>
        /// Settings are migrated before the external program runs. The helper's output is read line
        /// by line into the log until the stream ends. The exit code is not checked. The name
        /// PublishGroup108 also names the service in ConfigureHost and FreeSelection.
        /// </summary>
        public static void SaveServer()
        {
            MigrateSettings();

            var servicePath = StoreCollection.PublishGroup(Strings.PublishGroup100, Environment.ProcessPath, Strings.PublishGroup101);
            var arguments = string.Format(Strings.PublishGroup104, Strings.PublishGroup108, servicePath);

            var process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.FileName = Strings.PublishGroup112;

            process.Start();
            var line = string.Empty;
            while (!process.StandardOutput.EndOfStream)
            {
                line = process.StandardOutput.ReadLine();
                Log.Info(line);
            }
        }

        /// <summary>
        /// Launches an external program without waiting for it. Shell execute is needed for the
        /// verb in elevated mode to take effect, and it also rules out redirecting output. The
        /// value returned by Start is not used.
        /// </summary>
        public static void SaveTextFile(bool elevated = false)
        {
            var process = new Process();
            if (elevated)
                process.StartInfo.Verb = Strings.PublishGroup105;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = Strings.PublishGroup106;
            process.StartInfo.Arguments = Strings.PublishGroup107;

            bool started = process.Start();
        }

        /// <summary>
        /// Runs the same launch as SaveTextFile, but with the elevated verb.
        /// </summary>
        public static void FormatImage()
        {
            SaveTextFile(true);
        }

        /// <summary>
        /// Returns false only when the service does not reach Running within the timeout. Other
        /// ServiceController errors, such as a service that does not exist, propagate to the
        /// caller.
        /// </summary>
        internal static bool FreeSelection(TimeSpan timeout)
        {
            var controller = new ServiceController { ServiceName = Strings.PublishGroup108 };
            try
            {
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return false;
            }

            return true;
        }

        public static void GenerateEditor()
        {
            TopshelfExitCode exitCode = HostFactory.Run(host =>
            {
                // The extra switch is declared so Topshelf accepts it on the command line.
                host.AddCommandLineDefinition(Strings.PublishGroup109, value => { });
                // Topshelf's own command removes the service that ConfigureHost names.
                host.ApplyCommandLine("uninstall");
                // This runs inside the configuration callback, before ConfigureHost names the
                // service. Its result is not used.
                int result = ProjectFactory.PublishGroup();
                ConfigureHost(host);
            });

            if (exitCode != TopshelfExitCode.Ok)
                Log.Error(string.Format(Strings.PublishGroup38, Strings.PublishGroup49, exitCode));
        }

        /// <summary>
        /// Returns the file path under the local data folder, creating the folder if needed. The
        /// file itself is not created.
        /// </summary>
        static string EnsureLocalFilePath()
        {
            string filePath = Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.Local), Strings.PublishGroup115);
            string folder = Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(folder))
            {
                var created = System.IO.Directory.CreateDirectory(folder);
            }

            return filePath;
        }

        /// <summary>
        /// Both Topshelf entry points use this setup. The service name must match the one used by
        /// FreeSelection and SaveServer. No account is set: it is only for Topshelf's installer,
        /// which the program does not use, and Topshelf sets it through a type .NET lacks.
        /// </summary>
        static void ConfigureHost(HostConfigurator host)
        {
            // Topshelf writes its own log entries through the same NLog factory as the service.
            host.UseNLog(ServiceLogFactory);
            // Topshelf constructs ToolbarLoader through its parameterless constructor, which
            // enables error handling.
            var service = host.Service<ToolbarLoader>();
            host.SetDescription(Strings.PublishGroup116);
            host.SetDisplayName(Strings.PublishGroup117);
            host.SetServiceName(Strings.PublishGroup108);
        }
    }
}
