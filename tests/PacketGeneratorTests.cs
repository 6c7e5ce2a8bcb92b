using System;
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
        static PacketInformation Probe(string collectorID, ushort hop) =>
            new PacketInformation(collectorID, DateTime.UtcNow, IPAddress.Loopback, "SystemPing", hop, 32,
                TimeSpan.FromSeconds(2), TimeSpan.Zero, 0, new byte[0], false, null);

        [Fact]
        public async Task ProbeBatchToLoopbackThroughTheSchedulerAnswersWithALatency()
        {
            lock (DirectoryManager.PacketGenInstances)
                if (!DirectoryManager.PacketGenInstances.Exists(i => i.ID == "SystemPing"))
                    DirectoryManager.PacketGenInstances.Add(new PacketGenInfo
                        { ID = "SystemPing", GenericPacketType = GenericPacketType.Trace, CreateGenerator = info => new AddinToken() });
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
    }
}
