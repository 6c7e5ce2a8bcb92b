using System.Threading.Tasks;
using Seldevel.Controller;
using Remoting;

namespace IxdaRex
{
    /// <summary>
    /// The client side of the service host (ToolbarLoader): connects to the engine it serves, with
    /// the same API, and makes the program's connection from it.
    /// </summary>
    internal static class WindowLayout
    {
        /// <summary>
        /// The flag marks a host that this process started itself (the launcher); the connection is
        /// made the same way.
        /// </summary>
        public static async Task<ServerConnection> AllocateFile(string host, int port, bool launcher)
        {
            var transport = new BasicTcpClient(host, port, new APIInfo(Strings.PublishGroup72, 1, 1));
            await transport.ConnectAsync().ConfigureAwait(false);
            return await ServerConnection.Create(transport).ConfigureAwait(false);
        }
    }
}
