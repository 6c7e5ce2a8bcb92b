using System;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.WebInterface.Services;

namespace WebInterface
{
    /// <summary>
    /// Starts and stops the web interface: one web host on the configured port, serving the
    /// controllers of this assembly over the given connection, behind HTTP basic authentication
    /// when a user name is set.
    /// </summary>
    public static class DeviceEventArgsSymbolDictionary
    {
        private static string username;
        private static string password;

        /// <summary>
        /// Whether the web host runs.
        /// </summary>
        public static bool PublishGroup => ImageScopeSymbolDictionary.colorInstance != null;

        /// <summary>
        /// The port the running web host was started on.
        /// </summary>
        public static int QuoteDrive { get; private set; }

        public static void FindXmlFile(ServerConnection connection, SettingStorage settings, CanvasCreationDelegate createCanvas, string contentRoot, Action<Exception> exceptionSink)
        {
            WebServerSettings ws = settings.GetServerSettings().WebServerSettings;
            NavigateControl(ws);
            var state = new PageTableSymbolDictionary(connection);
            var imageSettings = new AssemblySettingsSymbolDictionary { CanvasFactory = createCanvas, ContentRoot = contentRoot, ExceptionSink = exceptionSink };

            IWebHost host = new WebHostBuilder()
                .UseKestrel()
                .UseContentRoot(contentRoot)
                .UseUrls("http://*:" + ws.Port)
                .ConfigureServices(services =>
                {
                    services.AddSingleton(state);
                    services.AddSingleton(imageSettings);
                    services.AddSingleton<ConfigTreeSymbolDictionary>();
                    services.AddControllers().AddApplicationPart(typeof(DeviceEventArgsSymbolDictionary).Assembly);
                })
                .Configure(app =>
                {
                    app.Use(async (context, next) =>
                    {
                        if (!string.IsNullOrEmpty(username) && context.Request.Headers.Authorization.ToString() !=
                            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)))
                        {
                            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            context.Response.Headers.WWWAuthenticate = "Basic";
                            return;
                        }
                        try
                        {
                            await next();
                        }
                        catch (Exception ex)
                        {
                            exceptionSink(ex);
                            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                        }
                    });
                    app.UseRouting();
                    app.UseEndpoints(endpoints => endpoints.MapControllers());
                })
                .Build();
            host.Start();
            ImageScopeSymbolDictionary.colorInstance = host;
            TreeNodeSetSymbolDictionary.colorInstance = host.ServerFeatures.Get<IServerAddressesFeature>()?.Addresses;
            QuoteDrive = ws.Port;
        }

        /// <summary>
        /// Takes the account from changed settings; the port and the enabled flag need a restart.
        /// </summary>
        public static void NavigateControl(WebServerSettings ws)
        {
            username = ws.Username;
            password = ws.Password;
        }

        /// <summary>
        /// Stops the web host, if it runs.
        /// </summary>
        public static void AllocateFile()
        {
            IWebHost host = ImageScopeSymbolDictionary.colorInstance;
            ImageScopeSymbolDictionary.colorInstance = null;
            TreeNodeSetSymbolDictionary.colorInstance = null;
            host?.StopAsync().GetAwaiter().GetResult();
            host?.Dispose();
        }
    }
}
