using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MagHubShared;
using Priority_Queue;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// The probe scheduler between the collectors' tracers and the packet generators. It keeps
    /// the registered kinds of generator, runs each scheduled trace when its time comes, sends the
    /// probe batches through the generator of their ping type, spacing each batch (a collector's
    /// trace) evenly over its packets' TimeToSend apart from the other batches, and hands every
    /// reply and generator failure to the collector it belongs to.
    /// </summary>
    public class DirectoryManager : IDisposable
    {
        /// <summary>The registered kinds of packet generator, first the default.</summary>
        public static readonly List<PacketGenInfo> PacketGenInstances = new List<PacketGenInfo>();

        /// <summary>The generic packet type of each registered ping type ID.</summary>
        public static Dictionary<string, GenericPacketType> aed => PacketGenInstances.ToDictionary(info => info.ID, info => info.GenericPacketType);

        /// <summary>The ping types the settings pages' scripts offer.</summary>
        public static IEnumerable<PacketGenInfo> DatabaseService => PacketGenInstances;

        readonly object sync = new object();
        readonly SimplePriorityQueue<StreamTable, long> schedule = new SimplePriorityQueue<StreamTable, long>();
        readonly LinkedList<PacketInformation> outbox = new LinkedList<PacketInformation>();
        /// <summary>When each batch (collector and trace time) sends next, and its spacing.</summary>
        readonly Dictionary<(string, DateTime), (long next, long step)> batches = new Dictionary<(string, DateTime), (long, long)>();
        readonly ConcurrentDictionary<string, EmulatorConverter> collectors = new ConcurrentDictionary<string, EmulatorConverter>();
        readonly Dictionary<string, IPacketGenerator> generators = new Dictionary<string, IPacketGenerator>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);
        readonly Thread worker;
        readonly Action threadPrioritySetter;
        bool disposed;

        public DirectoryManager(Action threadPrioritySetter = null)
        {
            this.threadPrioritySetter = threadPrioritySetter ?? (() => { });
            worker = new Thread(Run) { IsBackground = true, Name = nameof(DirectoryManager) };
            worker.Start();
        }

        /// <summary>Routes the replies and failures of a collector's probes to its callbacks.</summary>
        public void RegisterCollector(string collectorID, EmulatorConverter callbacks) => collectors[collectorID] = callbacks;

        public void UnregisterCollector(string collectorID)
        {
            collectors.TryRemove(collectorID, out _);
            lock (sync)
            {
                foreach (var item in schedule.Where(s => s.CollectorID == collectorID).ToList())
                    schedule.Remove(item);
                RemoveQueued(p => p.CollectorID == collectorID);
            }
        }

        /// <summary>Queues a batch of probes.</summary>
        public void FindAssistant(PacketInformation[] packets)
        {
            lock (sync)
            {
                foreach (var packet in packets)
                    outbox.AddLast(packet);
            }
            wake.Set();
        }

        /// <summary>Runs the entry's callback once the QueueProvider clock reaches its When.</summary>
        public void AllocateFile(StreamTable entry)
        {
            lock (sync)
                schedule.Enqueue(entry, entry.When);
            wake.Set();
        }

        /// <summary>Drops the queued probes of a trace that go past the hop where the target answered.</summary>
        public void QuoteDrive(string collectorID, DateTime traceDate, ushort hop)
        {
            lock (sync)
                RemoveQueued(p => p.CollectorID == collectorID && p.TraceDateTime == traceDate && !p.IsTargetProbe && p.Hop > hop);
        }

        void RemoveQueued(Func<PacketInformation, bool> match)
        {
            for (var node = outbox.First; node != null;)
            {
                var next = node.Next;
                if (match(node.Value))
                    outbox.Remove(node);
                node = next;
            }
            foreach (var batch in batches.Keys.Where(key => !outbox.Any(p => (p.CollectorID, p.TraceDateTime) == key)).ToList())
                batches.Remove(batch);
        }

        void Run()
        {
            threadPrioritySetter?.Invoke();
            while (!disposed)
            {
                StreamTable due = null;
                PacketInformation packet = null;
                long now = QueueProvider.GetAbsoluteTime();
                long wait = TimeSpan.TicksPerSecond;
                lock (sync)
                {
                    if (schedule.Count > 0 && schedule.First.When <= now)
                        due = schedule.Dequeue();
                    else if (schedule.Count > 0)
                        wait = Math.Min(wait, schedule.First.When - now);
                    // The first queued packet whose batch is due goes out; a batch that is not
                    // due holds back only its own packets.
                    for (var node = due == null ? outbox.First : null; node != null && packet == null; node = node.Next)
                    {
                        var key = (node.Value.CollectorID, node.Value.TraceDateTime);
                        batches.TryGetValue(key, out var batch);
                        if (batch.next > now)
                            wait = Math.Min(wait, batch.next - now);
                        else if (Generator(node.Value.PacketTypeID).IsOverScheduled)
                            wait = TimeSpan.TicksPerMillisecond;
                        else
                        {
                            packet = node.Value;
                            outbox.Remove(node);
                            int left = outbox.Count(p => (p.CollectorID, p.TraceDateTime) == key);
                            // A batch's spacing is its TimeToSend over the packets it had when its
                            // first one went out.
                            long step = batch.step > 0 ? batch.step : packet.TimeToSend.Ticks / (left + 1);
                            if (left == 0)
                                batches.Remove(key);
                            else
                                batches[key] = (now + step, step);
                        }
                    }
                }
                if (due != null)
                    due.PublishGroup(due.TraceInterval);
                else if (packet != null)
                    Send(packet);
                else
                    wake.WaitOne(TimeSpan.FromTicks(Math.Max(wait, TimeSpan.TicksPerMillisecond)));
            }
        }

        void Send(PacketInformation packet)
        {
            try
            {
                var generator = Generator(packet.PacketTypeID);
                generator.EnsureStarted();
                generator.PacketsSent++;
                generator.SendPackets(packet);
            }
            catch (Exception ex)
            {
                Failed(ex, packet.CollectorID);
            }
        }

        /// <summary>The generator of a ping type, made on first use; an unknown type takes the default.</summary>
        IPacketGenerator Generator(string pingTypeID)
        {
            lock (generators)
            {
                var info = PacketGenInstances.FirstOrDefault(i => i.ID == pingTypeID) ?? PacketGenInstances.FirstOrDefault()
                    ?? throw new InvalidOperationException("No packet generator is registered.");
                if (!generators.TryGetValue(info.ID, out var generator))
                {
                    generator = info.CreateGenerator(info);
                    generator.ThreadPrioritySetter = threadPrioritySetter;
                    generator.OnPacketResponse += (sender, reply) => Replied(reply);
                    generator.ContextException += Failed;
                    generators[info.ID] = generator;
                }
                return generator;
            }
        }

        void Replied(PacketInformation packet)
        {
            if (collectors.TryGetValue(packet.CollectorID ?? string.Empty, out var callbacks))
                callbacks.PacketResponseCallback?.Invoke(packet);
        }

        void Failed(Exception exception, string collectorID)
        {
            if (collectorID != null && collectors.TryGetValue(collectorID, out var callbacks))
                callbacks.EngineContextExceptionCallback?.Invoke(exception);
        }

        public void Dispose()
        {
            disposed = true;
            wake.Set();
            lock (generators)
            {
                foreach (var generator in generators.Values)
                    generator.Stop();
                generators.Clear();
            }
        }
    }
}
