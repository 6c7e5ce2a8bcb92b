/*
 * Builds the application's startup options from the process command line. A case-insensitive
 * fluent parser fills the named options and shows help through `LineContext`. Afterwards, the raw
 * arguments are scanned directly. That scan finds the first existing .pp2 and .ppws files, forces
 * service engine mode on "-embedding", and picks at most one service command. These raw scans run
 * after parsing, so they override the parser's `EngineMode` and are the only source of
 * `ServiceCommand`, `LoadPP2File` and `LoadPPWSFile`.
 */
using Fclp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace IxdaRex.WPF
{
    public class AppArguments
    {       
        public string IxdaRexProtocolUrl { get; set; }        

        public List<string> TraceTargets { get; set; }
        public string LoadPP2File { get; set; }
        public string LoadPPWSFile { get; set; }
        public string ConfigID { get; set; }
        public EngineModeValue EngineMode { get; set; }
        public ActionVerb ServiceCommand { get; set; }
        public bool FromInstaller { get; set; }

        /// <summary>
        /// Uses `Environment.GetCommandLineArgs`, whose first element is the executable path, so
        /// this method needs no input.
        /// </summary>
        public static AppArguments Parse()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();

            var p = new FluentCommandLineParser<AppArguments>();
            p.IsCaseSensitive = false;

            p.Setup(arg => arg.ConfigID).As("ConfigID");
            p.Setup(arg => arg.IxdaRexProtocolUrl).As("IxdaRexProtocolUrl");
            p.Setup(arg => arg.TraceTargets)
                .As("TraceTargets")
                .WithDescription("List of targets to start engine with.");

            p.Setup(arg => arg.EngineMode)
             .As("EngineMode")
             .WithDescription("Runtime mode for engine - service/client/builtin");

            p.Setup(arg => arg.FromInstaller).As("FromInstaller")
              .WithDescription("Hide informational message boxes ");

            // Passing "-?" or "-Help" shows the formatted help in a message box and exits with
            // code 0, so `Parse` never returns in that case.
            p.SetupHelp("?", "Help")
                .Callback(text =>
                {
                    MessageBox.Show(text);
                    Environment.Exit(0);
                })
                .WithHeader("IxdaRex.exe -TraceTargets www.google.com www.yahoo.com" + DeploymentResolver.FindXmlFile + "EngineMode:BuiltIn -ServiceCommand:{InstallService,UninstallService,UpdateService} -RegServer:{Mode:Wmi} -Tracing -FromInstaller")
                .WithCustomFormatter(new LineContext());

            var result = p.Parse(commandLineArgs);

            var p2 = p.Object;
            // Takes the first argument whose extension is ".pp2" in any case and that exists as a
            // file once resolved to a full path against the current directory. The result is null
            // when no argument qualifies.
            p2.LoadPP2File = commandLineArgs
                .Where(a => Path.GetExtension(a)?.ToLower() == ".pp2")
                .Select(Path.GetFullPath)
                .FirstOrDefault(File.Exists);

            p2.LoadPPWSFile = commandLineArgs
                .Where(a => Path.GetExtension(a)?.ToLower() == ".ppws")
                .Select(Path.GetFullPath)
                .FirstOrDefault(File.Exists);

            // The check compares whole arguments after lower-casing, so "-Embedding" matches but
            // "/embedding" or "-embedding:x" does not.
            var all = commandLineArgs.Select(a => a.ToLower());

            if (all.Contains("-embedding"))
                p.Object.EngineMode = EngineModeValue.Service;

            // Only the first switch found in this order is applied. For example, passing both
            // "-regserver" and "-installservice" yields `InstallService`.
            if (all.Contains("-installservice"))
                p.Object.ServiceCommand = ActionVerb.InstallService;
            else if (all.Contains("-updateservice"))
                p.Object.ServiceCommand = ActionVerb.UpdateService;
            else if (all.Contains("-uninstallservice"))
                p.Object.ServiceCommand = ActionVerb.UninstallService;
            else if (all.Contains("-regserver"))
                p.Object.ServiceCommand = ActionVerb.RegServer;
            else if (all.Contains("-unregserver"))
                p.Object.ServiceCommand = ActionVerb.UnRegServer;

            return p.Object;
        }

        [Flags]
        public enum EngineModeValue
        {
            /// <summary>
            /// `Auto` (0) is what `EngineMode` holds when no option or "-embedding" sets it.
            /// </summary>
            Auto = 0,
            BuiltIn = 1,
            BuiltInRemote = 2,
            LocalService = 3,
            Service = 4,
            Client = 5
        }

        [Flags]
        public enum ActionVerb
        {
            /// <summary>
            /// `None` (0) stays in place when none of the service switches appears.
            /// </summary>
            None = 0,
            InstallService = 1,
            UninstallService = 2,
            UpdateService = 4,

            RegServer = 5,
            UnRegServer = 6,
        }
    }
}
