using System;
using System.Linq;
using System.Threading;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public class ToolboxScope : IPacketGenerator
    {
        private decimal _packetsSent = 0;
        private Action _threadPrioritySetter;

        public decimal PacketsSent { get => _packetsSent; set => _packetsSent = value; }
        public Action ThreadPrioritySetter { get => _threadPrioritySetter; set => _threadPrioritySetter = value; }
        public bool IsOverScheduled => false;
        public event ContextEventArgs ContextException;
        public event EventHandler<PacketInformation> OnPacketResponse;

        private bool _started = false;

        /// <summary>
        /// -q 1 with -M and -m both set to the hop makes traceroute probe exactly one hop, giving
        /// one output line.
        /// </summary>
        private const string TracerouteCommandTemplate = "traceroute -n -q 1 -P ICMP -w {timeout} -M {hop} -m {hop} {target}";

        public ToolboxScope()
        {
        }

        public void Stop()
        {
            if (!_started)
                return;

            _started = false;
        }

        public void Start()
        {
            _started = true;
        }

        public void EnsureStarted()
        {
            if(!_started)
            {
                Start();
            }
        }

        private void ParseResponse(PacketInformation packet, string response)
        {
            string[] parts = response.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts[1] == "*")
            {
                packet.SetDidTimeout();
                return;
            }

            var replyAddress = System.Net.IPAddress.Parse(parts[1]);

            // float.Parse uses the current culture, so the decimal separator must match the tool's
            // output.
            var rawTime = float.Parse(parts[2]);

            packet.SetLatency(rawTime);
            packet.SetReplyAddress(replyAddress);
        }

        /// <summary>
        /// Timeout is rounded to whole seconds, e.g. 2.6 s becomes 3 and 0.4 s becomes 0.
        /// </summary>
        private string BuildCommand(string template, System.Net.IPAddress target, TimeSpan timeout, ushort hop, int packetSize)
        {
            // round TimeSpan to nearest second, traceroute does not have more precision
            return template.Replace(ViewTree.PublishGroup(55144), Math.Round(timeout.TotalSeconds).ToString()).Replace(ViewTree.PublishGroup(55163), hop.ToString()).Replace(ViewTree.PublishGroup(55174), target.ToString()).Replace(ViewTree.PublishGroup(55191), packetSize.ToString());
        }

        /// <summary>
        /// Probes run sequentially; each awaits its process output before the next starts.
        /// </summary>
        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (PacketInformation packet in packetRequests)
            {
                try
                {
                    // Build command, splitting the verb from the command
                    // so that the argument escaping is handled correctly by .NET
                    string input = BuildCommand(TracerouteCommandTemplate, packet.TargetAddress, packet.Timeout, packet.Hop, packet.PacketSize);
                    // Splits only at the first space: the executable name, then the rest as one
                    // argument string.
                    string[] commandParts = input.Split(new[] { ' ' }, 2);
                    string fileName = commandParts[0];
                    string arguments = commandParts[1];

                    // Start a new instance of the traceroute executable
                    // for each pingee.
                    var process = new System.Diagnostics.Process
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = fileName,
                            Arguments = arguments,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                        }
                    };

                    // Start the traceroute process and wait for it's one line output to be read.
                    var processStart = process.Start();
                    // Only the first output line is read; the process is not waited on or disposed
                    // here.
                    var endResult = await process.StandardOutput.ReadLineAsync();

                    // Parse the success/no-success response.
                    ParseResponse(packet, endResult);
                    // No response is raised when parsing throws; the exception goes to
                    // ContextException instead.
                    this.OnPacketResponse?.Invoke(this, packet);
                }
                catch (Exception exc)
                {
                    this.ContextException(exc, packet.CollectorID);
                }
            }
        }
    }
}
