// Stand-in for the SsdpRadar library (not served by any registry): sends an SSDP M-SEARCH to the
// local network and reports each device that answers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SsdpRadar
{
    public static class SsdpSearch
    {
        static readonly IPEndPoint multicast = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        /// <summary>
        /// Searches for all devices and calls <paramref name="found"/> for each answer that comes
        /// within <paramref name="wait"/>.
        /// </summary>
        public static async Task FindDevicesAsync(Action<SsdpDevice> found, TimeSpan wait, CancellationToken token)
        {
            var request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: ssdp:all\r\n\r\n");
            using (var client = new UdpClient(AddressFamily.InterNetwork))
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(wait);
                await client.SendAsync(request, request.Length, multicast);
                try
                {
                    while (true)
                    {
                        var answer = await client.ReceiveAsync(timeout.Token);
                        found(Parse(answer.RemoteEndPoint.Address, Encoding.ASCII.GetString(answer.Buffer)));
                    }
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                }
            }
        }

        /// <summary>Reads the headers of one search answer.</summary>
        public static SsdpDevice Parse(IPAddress from, string answer)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in answer.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            headers.TryGetValue("LOCATION", out var location);
            headers.TryGetValue("SERVER", out var server);
            headers.TryGetValue("USN", out var usn);
            return new SsdpDevice { RemoteEndPoint = from, Location = location, Server = server, Usn = usn };
        }
    }
}
