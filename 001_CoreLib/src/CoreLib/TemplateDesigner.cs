using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MacAddressVendorLookup;
using Seldevel.NetworkDiscovery;

namespace CoreLib
{
    /// <summary>
    /// The device discovery engine behind MethodScope. Each scanner adds the devices it finds to
    /// the running Process; the engine task fills in the host name and the vendor of each device.
    /// </summary>
    public class TemplateDesigner
    {
        private const int PingTimeout = 1000;
        private const int MaxSubnetHosts = 1024;
        private static readonly TimeSpan AnswerWait = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan NeighbourPollInterval = TimeSpan.FromSeconds(5);

        private readonly Func<ServerFactory> pingerFactory;
        private readonly Func<DockingPaneSettings> neighbourTableFactory;
        private readonly Func<ControlList> nameResolverFactory;

        public TemplateDesigner(Func<ServerFactory> pingerFactory, Func<DockingPaneSettings> neighbourTableFactory, Func<ControlList> nameResolverFactory)
        {
            this.pingerFactory = pingerFactory;
            this.neighbourTableFactory = neighbourTableFactory;
            this.nameResolverFactory = nameResolverFactory;
            PublishGroup = Task.FromResult(new AddressMatcher());
        }

        /// <summary>
        /// The vendor lookup; QuoteDrive loads it anew.
        /// </summary>
        public Task<AddressMatcher> PublishGroup { get; private set; }

        public void QuoteDrive()
        {
            PublishGroup = Task.Run(() => new AddressMatcher());
        }

        /// <summary>
        /// Runs until cancelled: every device the scanners report gets its host name and, once its
        /// hardware address is known, its vendor.
        /// </summary>
        public Task FindXmlFile(Process process, CancellationToken cancellationToken)
        {
            var finished = new TaskCompletionSource<bool>();
            var resolver = nameResolverFactory();
            DiskInfo describe = args => Task.Run(() => Describe(args.Item, resolver), cancellationToken);
            process.PublishGroup += describe;
            cancellationToken.Register(() =>
            {
                process.PublishGroup -= describe;
                resolver.Dispose();
                finished.TrySetResult(true);
            });
            return finished.Task;
        }

        /// <summary>
        /// Subnet scan: pings every address of each local IPv4 network.
        /// </summary>
        public async Task QuoteBookmark(Process process, CancellationToken cancellationToken)
        {
            using (var pinger = pingerFactory())
            {
                var pings = new List<Task>();
                foreach (var local in LocalAddresses())
                {
                    foreach (var address in SubnetAddresses(local.Address, local.IPv4Mask))
                    {
                        pings.Add(Ping(pinger, process, local.Address, address, cancellationToken));
                    }
                }
                await Task.WhenAll(pings);
            }
        }

        /// <summary>
        /// Zeroconf: asks the local network for its DNS-SD services and adds each device that
        /// answers.
        /// </summary>
        public async Task UncheckPane(Process process, CancellationToken cancellationToken)
        {
            var query = DnsServiceQuery("_services._dns-sd._udp.local");
            using (var client = new UdpClient(AddressFamily.InterNetwork))
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(AnswerWait);
                await client.SendAsync(query, query.Length, new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353));
                try
                {
                    while (true)
                    {
                        var answer = await client.ReceiveAsync(timeout.Token);
                        Found(process, answer.RemoteEndPoint.Address, StringConstants.PROTO_MDNS_NAME, device => { });
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                }
            }
        }

        /// <summary>
        /// SSDP: adds each device that answers a search, with its server text as description.
        /// </summary>
        public Task DisableDatabase(Process process, CancellationToken cancellationToken)
        {
            return SsdpRadar.SsdpSearch.FindDevicesAsync(
                device => Found(process, device.RemoteEndPoint, StringConstants.PROTO_SSDP_NAME, item => AddDescription(item, device.Server)),
                AnswerWait, cancellationToken);
        }

        /// <summary>
        /// ARP: reads the neighbour table until cancelled and adds each address with its hardware
        /// address.
        /// </summary>
        public async Task AllocateFile(Process process, CancellationToken cancellationToken)
        {
            var neighbours = neighbourTableFactory();
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (var entry in neighbours.PublishGroup())
                {
                    Found(process, entry.Address, StringConstants.PROTO_ARP_NAME, device => device.MacAddress = entry.MacAddress);
                }
                await Task.Delay(NeighbourPollInterval, cancellationToken);
            }
        }

        private async Task Ping(ServerFactory pinger, Process process, IPAddress source, IPAddress destination, CancellationToken cancellationToken)
        {
            var reply = await pinger.PublishGroup(destination, source, 128, 0, PingTimeout, new byte[32], cancellationToken);
            if (reply?.ReplyFrom != null)
            {
                Found(process, destination, StringConstants.PROTO_SUBNET_SCAN_NAME, device => device.PingLatency = (float)reply.RoundTrip.TotalMilliseconds);
            }
        }

        private static void Found(Process process, IPAddress address, string protocol, Action<DeviceInfo> fill)
        {
            Func<DeviceInfo, bool> update = device =>
            {
                var protocols = device.DiscoveryProtocols ?? new string[0];
                if (!protocols.Contains(protocol))
                    device.DiscoveryProtocols = protocols.Concat(new[] { protocol }).ToArray();
                fill(device);
                return true;
            };
            process.QuoteDrive(address, () =>
            {
                var device = new DeviceInfo(address);
                update(device);
                return device;
            }, update);
        }

        private static void AddDescription(DeviceInfo device, string description)
        {
            var descriptions = device.Descriptions ?? new string[0];
            if (!string.IsNullOrEmpty(description) && !descriptions.Contains(description))
                device.Descriptions = descriptions.Concat(new[] { description }).ToArray();
        }

        private void Describe(DeviceInfo device, ControlList resolver)
        {
            if (device.Hostname == null)
                device.Hostname = resolver.PublishGroup(device.IP, false)?.FirstOrDefault() ?? string.Empty;
            if (device.MacAddress != null && device.MacVendor == null)
                device.MacVendor = PublishGroup.Result.FindInfo(device.MacAddress);
        }

        private static IEnumerable<UnicastIPAddressInformation> LocalAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.IPv4Mask != null);
        }

        /// <summary>
        /// The host addresses of the network that <paramref name="local"/> is in, at most
        /// MaxSubnetHosts of them, without the network's own and its broadcast address.
        /// </summary>
        private static IEnumerable<IPAddress> SubnetAddresses(IPAddress local, IPAddress mask)
        {
            uint address = ToUInt(local), netmask = ToUInt(mask);
            uint network = address & netmask, broadcast = network | ~netmask;
            for (uint host = network + 1, count = 0; host < broadcast && count < MaxSubnetHosts; host++, count++)
            {
                if (host != address)
                    yield return new IPAddress(BitConverter.GetBytes(host).Reverse().ToArray());
            }
        }

        private static uint ToUInt(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        /// <summary>
        /// A DNS query with one PTR question for <paramref name="name"/>.
        /// </summary>
        private static byte[] DnsServiceQuery(string name)
        {
            var query = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (var label in name.Split('.'))
            {
                query.Add((byte)label.Length);
                query.AddRange(System.Text.Encoding.ASCII.GetBytes(label));
            }
            query.AddRange(new byte[] { 0, 0, 12, 0, 1 });
            return query.ToArray();
        }
    }
}
