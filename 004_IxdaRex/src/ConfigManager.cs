/*
 * Runs a named-pipe handoff between two processes of the app under one fixed pipe name.
 * `PublishGroup` starts a long-running background task that loops: it creates a single-instance
 * pipe that only the current Windows user may read or write, waits for one client, reads that
 * client's whole UTF-8 message, and passes the text to the callback. `QuoteDrive` is the client
 * side. It connects to that pipe, sends the protocol URL argument (or, for a local-mode config
 * URL, the value `Find` derives from `Whitelist`'s path), waits for the server to read it, and
 * closes. A server must already be listening, or the client's one-second connect fails.
 */
using MagHubShared;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace IxdaRex
{
    public static class ConfigManager
    {
        const string _pipeName = "IXDAREX_ARGUMENT_PASSING_PIPE";

        public static void PublishGroup(Func<string, Task> callback, Action<Exception> errorHandler)
        {
            Task.Factory.StartNew(() =>
             {
                 try
                 {
                     while (true)
                     {
                         // The security object is rebuilt on every pass. It grants `ReadWrite`
                         // only to the SID of the user running this process.
                         var pipeSecurity = new PipeSecurity();
                         SecurityIdentifier sid;
                         using (var identity = WindowsIdentity.GetCurrent())
                         {
                             sid = identity.User;
                         }
                         pipeSecurity.SetAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                         // With at most one server instance, this pipe serves one client per pass.
                         // Any exception thrown here that is not caught by the inner block ends
                         // the background task. `UnauthorizedAccessException` and `IOException`
                         // end it silently; anything else goes to `errorHandler` first.
                         using (var namedPipeServer = NamedPipeServerStreamAcl.Create(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 10000, 10000, pipeSecurity))
                         using (var sr = new StreamReader(namedPipeServer, Encoding.UTF8, false, 10000, true))
                         {
                             try
                             {
                                 namedPipeServer.WaitForConnection();

                                 // `ReadToEnd` returns only once the client closes its end, which
                                 // is why `QuoteDrive` closes the pipe after sending.
                                 var s = sr.ReadToEnd();
                                 // The callback is started with the received text, and the loop
                                 // then moves on to the next connection.
                                 var t = callback(s);
                             }
                             catch (Exception ex)
                             {
                                 // Errors during the wait, the read or the callback's synchronous
                                 // part are reported here, and the loop keeps listening.
                                 errorHandler(ex);
                             }
                             finally
                             {
                                 namedPipeServer.Disconnect();
                             }
                         }
                     }
                 }
                 catch(UnauthorizedAccessException)
                 {
                     return;
                 }
                 catch(IOException)
                 {
                     return;
                 }
                 catch (Exception ex)
                 {
                     errorHandler(ex);
                 }
             }, TaskCreationOptions.LongRunning);
        }

        public static async Task<bool> QuoteDrive(Func<string> Whitelist, Func<MagHubConfigUrl, string, string> Find)
        {
            // Without a protocol URL, no pipe is opened and false is returned.
            if (string.IsNullOrEmpty(ServerInvoker.AppArguments.IxdaRexProtocolUrl))
            {
                return false;
            }

            // try transfering config files to main process
            using (var pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                if (!pipeClient.IsConnected)
                {
                    // `Connect` throws `TimeoutException` after 1000 ms if no server is listening.
                    // That exception reaches the caller rather than producing false.
                    pipeClient.Connect(1000);
                }

                var argToSend = ServerInvoker.AppArguments.IxdaRexProtocolUrl;

                // A URL that does not parse, or parses to a non-local mode, is sent unchanged.
                if (MagHubConfigUrl.TryParse(ServerInvoker.AppArguments.IxdaRexProtocolUrl, out var url))
                {
                    if (url.Mode == MagHubConfigMode.Local)
                    {
                        var configPath = Whitelist();
                        argToSend = Find(url, configPath);
                    }
                }

                // `leaveOpen` is true, so disposing the writer leaves the pipe open for the drain
                // wait below.
                using (var sw = new StreamWriter(pipeClient, Encoding.UTF8, 10000, true))
                {
                    await sw.WriteAsync(argToSend);
                    await sw.FlushAsync();
                }

                // This blocks until the server has read every byte written. Closing afterwards
                // then lets the server's `ReadToEnd` finish.
                pipeClient.WaitForPipeDrain();
                pipeClient.Close();

                return true;
            }
        }
    }
}
