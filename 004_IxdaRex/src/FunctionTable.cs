using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IxdaRex {
    public static class FunctionTable {
        private class Startup : IStartup {
            public void Configure(IApplicationBuilder app) {
            }

            public IServiceProvider ConfigureServices(IServiceCollection services) {
                return services.BuildServiceProvider();
            }
        }

        /// <summary>
        /// Blocks until the server has started and stopped. Running the async work on the thread
        /// pool keeps its continuations off the caller's context, so waiting on Result from the UI
        /// thread does not deadlock.
        /// </summary>
        public static bool PublishGroup(uint port) {
            Task<bool> serverTask = Task.Run<bool>(async () => await QuoteDrive(port));
            return serverTask.Result;
        }

        /// <summary>
        /// Starts the host on the given port, waits until it reports started, then stops it.
        /// Returns true only when all of this completes; any exception gives false.
        /// </summary>
        public static async Task<bool> QuoteDrive(uint port) {
            string[] urls = new string[1];
            urls[0] = string.Format(MemoryConverter.PublishGroup(59759), port);

            IWebHostBuilder builder = new WebHostBuilder()
                .UseUrls(urls)
                .UseStartup<Startup>()
                .UseKestrel();

            try
            {
                // Host the HTTP server.
                IWebHost host = builder.Build();

                using (host)
                {
                    IApplicationLifetime lifetime = host.Services.GetService<IApplicationLifetime>();

                    // The lifetime tokens are awaited through delays that end when they are
                    // cancelled, so a host that fails to start leaves no thread waiting on them.
                    Task<bool> started = Task.Delay(Timeout.Infinite, lifetime.ApplicationStarted).ContinueWith(delay => true);
                    Task<bool> stopped = Task.Delay(Timeout.Infinite, lifetime.ApplicationStopped).ContinueWith(delay => true);
                    CancellationTokenSource cancellation = new CancellationTokenSource();

                    host.Start();

                    // Wait for the HTTP server to start.
                    bool startedResult = await started;
                    cancellation.Cancel();

                    // Gracefully stop the HTTP server
                    await host.StopAsync();
                    // Waiting for ApplicationStopped means shutdown has finished before the using
                    // block disposes the host.
                    bool stoppedResult = await stopped;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs an executable from the system directory with the port and the current user's domain
        /// and name as arguments, and returns its result.
        /// </summary>
        public static SelectionConverter NavigateControl(uint port) {
            string domain = Environment.UserDomainName;
            string user = Environment.UserName;

            string executablePath = Path.Combine(Environment.SystemDirectory, MemoryConverter.PublishGroup(40576));
            string arguments = string.Format(MemoryConverter.PublishGroup(40595), port, domain, user);
            return FileSerializer.QuoteDrive(executablePath, arguments);
        }
    }
}
