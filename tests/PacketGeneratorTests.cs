using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using MagHubShared;
using Seldevel.PacketGenerator;
using Xunit;

namespace Tests
{
    public class PacketGeneratorTests
    {
        static PacketInformation Probe(string collectorID, ushort hop, DateTime? trace = null, TimeSpan timeToSend = default) =>
            new PacketInformation(collectorID, trace ?? DateTime.UtcNow, IPAddress.Loopback, "SystemPing", hop, 32,
                TimeSpan.FromSeconds(2), timeToSend, 0, new byte[0], false, null);

        internal static void RegisterSystemPing()
        {
            lock (DirectoryManager.PacketGenInstances)
                if (!DirectoryManager.PacketGenInstances.Exists(i => i.ID == "SystemPing"))
                    DirectoryManager.PacketGenInstances.Add(new PacketGenInfo
                        { ID = "SystemPing", GenericPacketType = GenericPacketType.Trace, CreateGenerator = info => new AddinToken(), CreateSettings = info => new ConfigService() });
        }

        [Fact]
        public async Task ProbeBatchToLoopbackThroughTheSchedulerAnswersWithALatency()
        {
            RegisterSystemPing();
            using var scheduler = new DirectoryManager();
            var reply = new TaskCompletionSource<PacketInformation>();
            scheduler.RegisterCollector("collector-1", new EmulatorConverter
            {
                PacketResponseCallback = packet => reply.TrySetResult(packet),
                EngineContextExceptionCallback = error => reply.TrySetException(error),
            });
            // A probe of another collector goes nowhere near this one.
            scheduler.FindAssistant(new[] { Probe("collector-1", 1), Probe("unregistered", 1) });

            var answer = await reply.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal((ushort)1, answer.Hop);
            Assert.Equal(IPAddress.Loopback, answer.ReplyAddress);
            Assert.False(answer.IsTimeoutOrNotParticipating);
            Assert.True(answer.Latency >= 0);
        }

        [Fact]
        public async Task HopsPastTheTargetAreDroppedFromTheQueue()
        {
            RegisterSystemPing();
            using var scheduler = new DirectoryManager();
            var answered = new System.Collections.Concurrent.ConcurrentBag<ushort>();
            var first = new TaskCompletionSource<bool>();
            scheduler.RegisterCollector("collector-2", new EmulatorConverter
            {
                PacketResponseCallback = packet => { answered.Add(packet.Hop); first.TrySetResult(true); },
            });
            // Four hops spread over four seconds: hop 1 goes at once, the others a second or more apart.
            var trace = DateTime.UtcNow;
            scheduler.FindAssistant(new[] { 1, 2, 3, 4 }.Select(hop => Probe("collector-2", (ushort)hop, trace, TimeSpan.FromSeconds(4))).ToArray());

            await first.Task.WaitAsync(TimeSpan.FromSeconds(20));
            scheduler.QuoteDrive("collector-2", trace, 2);
            await Task.Delay(TimeSpan.FromSeconds(5));

            Assert.Equal(new ushort[] { 1, 2 }, answered.OrderBy(hop => hop).ToArray());
        }
    }
}
