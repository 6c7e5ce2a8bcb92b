/*
 * Sends UDP packets described by PacketInformation and reports each outcome (matched reply,
 * timeout or send setup failure) through OnPacketResponse. SendPackets queues requests, and a
 * processing thread picks a per-interface socket group, reserves a port in it, applies TTL and
 * IPv4 options, registers the packet in openRequests and sends. A receive thread waits on every
 * group's event handle plus a control handle and matches reset errors to packets by remote port. A
 * timeout thread scans openRequests and sleeps until the next deadline or until a send wakes it.
 * Start must run before SendPackets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public partial class WindowsUdpPacketGenerator : IPacketGenerator
    {
        public const String Name = "WindowsUdp";

        /// <summary>
        /// Wait result that the receive loop answers by waiting again. The next three are error
        /// codes compared after each socket receive.
        /// </summary>
        private const uint WsaWaitTimeout = 258;
        private const int WsaWouldBlock = 10035;
        private const int WsaNetReset = 10052;
        private const int WsaConnReset = 10054;
        /// <summary>
        /// TimeSpan ticks are 100 ns, so this is 50 ms: the fixed sleep used when the next deadline
        /// is nearer than that.
        /// </summary>
        private const long MinimumWaitTicks = 500000;

        private decimal packetsSent = 0;
        public decimal PacketsSent
        {
            get { return packetsSent; }
            set { packetsSent = value; }
        }

        /// <summary>
        /// Invoked first on the receive and processing threads, not the timeout thread, so it must
        /// be assigned before Start.
        /// </summary>
        private Action threadPrioritySetter;
        public Action ThreadPrioritySetter
        {
            get { return threadPrioritySetter; }
            set { threadPrioritySetter = value; }
        }

        public bool IsOverScheduled
        {
            get { return this.sendRequests.Count > 20; }
        }

        /// <summary>
        /// Raised with the exception and the packet's CollectorID, or ControlOptions.colorInstance
        /// when no packet applies. It is invoked without a null check, so a handler must be
        /// attached.
        /// </summary>
        public event ContextEventArgs ContextException;

        /// <summary>
        /// Raised with the packet on a matched reply, a timeout, or when no socket group could be
        /// chosen. Some calls skip the null check.
        /// </summary>
        public event EventHandler<PacketInformation> OnPacketResponse;

        private BlockingCollection<PacketInformation> sendRequests;
        private CancellationTokenSource cancellationTokenSource;
        private AutoResetEvent autoResetEvent;
        /// <summary>
        /// Sent but unanswered packets, mapped to the group holding their port. SendPacket adds
        /// entries, the receive thread removes them on a reply, and the timeout thread removes
        /// expired ones.
        /// </summary>
        private ConcurrentDictionary<PacketInformation, SocketGroup> openRequests;
        /// <summary>
        /// Socket groups keyed by network interface Id. GetSocketGroup adds to it and the receive
        /// thread builds its wait list from it, both under a lock on this dictionary.
        /// </summary>
        private Dictionary<string, InterfaceSocketGroups> socketGroups;
        private ToolbarConverter converter;
        /// <summary>
        /// Handle at index 0 of the receive thread's wait list. A wake on it makes that thread
        /// rebuild the list.
        /// </summary>
        private IntPtr socketControlEvent;

        /// <summary>
        /// A socket with its event handle and a fixed port window, where slot i of AssignedPackets
        /// holds the packet using port startPort + i. Every slot method locks the array, so the
        /// three threads can share it.
        /// </summary>
        private class SocketGroup
        {
            public Socket Socket { get; set; }
            public IntPtr WsaEvent { get; set; }

            private ushort startPort;
            private ushort endPort;

            private PacketInformation[] AssignedPackets;

            public SocketGroup(ushort startPort, ushort endPort)
            {
                this.startPort = startPort;
                this.endPort = endPort;
                // The end port is exclusive: a window of 33434 to 33625 gives 191 slots, for ports
                // 33434 to 33624.
                this.AssignedPackets = new PacketInformation[endPort - startPort];
            }

            public bool MatchesPortRange(ref ushort startPort, ref ushort endPort)
            {
                return this.startPort == startPort && this.endPort == endPort;
            }

            /// <summary>
            /// Takes the lowest free slot. For example, with startPort 33434 and slots 0 and 1 in
            /// use it returns 33436. A full window returns 0 and assigns nothing.
            /// </summary>
            public ushort AssignPort(PacketInformation packetInformation)
            {
                lock (this.AssignedPackets)
                {
                    for (ushort i = 0; i < this.AssignedPackets.Length; i++)
                    {
                        if (this.AssignedPackets[i] == null)
                        {
                            this.AssignedPackets[i] = packetInformation;
                            return (ushort)(i + this.startPort);
                        }
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Ports outside [startPort, endPort) and empty slots return false. Clearing the slot
            /// frees the port and makes a later Release of the same packet fail, so the timeout
            /// thread does not also report it.
            /// </summary>
            public bool TryTakePacket(ushort port, out PacketInformation packetInformation)
            {
                lock (this.AssignedPackets)
                {
                    if (port >= this.startPort && port < this.endPort)
                    {
                        packetInformation = this.AssignedPackets[port - this.startPort];
                        if (packetInformation != null)
                        {
                            this.AssignedPackets[port - this.startPort] = null;
                            return true;
                        }
                        return false;
                    }
                    packetInformation = null;
                    return false;
                }
            }

            /// <summary>
            /// The timeout thread reports a timeout only when this returns true, which it does not
            /// after TryTakePacket has claimed the packet.
            /// </summary>
            public bool Release(PacketInformation packetInformation)
            {
                lock (this.AssignedPackets)
                {
                    int index = Array.IndexOf(this.AssignedPackets, packetInformation);
                    if (index != -1)
                    {
                        this.AssignedPackets[index] = null;
                        return true;
                    }
                    return false;
                }
            }
        }

        private partial class InterfaceSocketGroups
        {
            private List<SocketGroup> socketsIPv4 = new List<SocketGroup>();
            private List<SocketGroup> socketsIPv6 = new List<SocketGroup>();

            public List<SocketGroup> SocketsIPv4
            {
                get { return socketsIPv4; }
                private set { socketsIPv4 = value; }
            }
            public List<SocketGroup> SocketsIPv6
            {
                get { return socketsIPv6; }
                private set { socketsIPv6 = value; }
            }

            private NetworkInterface networkInterface;
            public Action<SocketGroup> SocketChanged;

            public InterfaceSocketGroups(NetworkInterface networkInterface)
            {
                this.networkInterface = networkInterface;
            }
        }

        public void EnsureStarted()
        {
            if (!this.finished)
            {
                Start();
            }
        }

        /// <summary>
        /// Set by Start and cleared by Stop, so a repeated Start or Stop does nothing until the
        /// other one runs.
        /// </summary>
        private bool finished = false;

        public void Start()
        {
            if (!this.finished)
            {
                this.finished = true;

                // Each Start creates fresh objects. The receive and timeout threads copy these
                // fields into locals when they begin, so they keep the objects of their own run.
                this.cancellationTokenSource = new CancellationTokenSource();
                this.autoResetEvent = new AutoResetEvent(false);

                this.sendRequests = new BlockingCollection<PacketInformation>();
                this.openRequests = new ConcurrentDictionary<PacketInformation, SocketGroup>();
                this.socketGroups = new Dictionary<string, InterfaceSocketGroups>();

                this.converter = new ToolbarConverter();

                Task.Factory.StartNew(TimeoutThreadFunc, TaskCreationOptions.LongRunning);
                Task.Factory.StartNew(ReceiveThreadStart, TaskCreationOptions.LongRunning);
                Task.Factory.StartNew(ProcessThreadStart, TaskCreationOptions.LongRunning);
            }
        }

        public void Stop()
        {
            if (this.finished)
            {
                this.finished = false;

                // Cancelling ends the receive and timeout loops at their next check.
                // CompleteAdding lets the processing loop finish once the queue is drained, and
                // Set wakes a timeout thread blocked in WaitOne so it sees the cancellation.
                this.cancellationTokenSource.Cancel();
                this.sendRequests.CompleteAdding();
                bool blob0 = this.autoResetEvent.Set();
                this.converter.Dispose();
            }
        }

        /// <summary>
        /// Valid only between Start and Stop: before Start the queue is null, and after Stop TryAdd
        /// throws because adding is complete. Otherwise the unbounded queue always accepts.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests)
        {
            for (int i = 0; i < packetRequests.Length; i++)
            {
                PacketInformation packetInformation = packetRequests[i];
                this.sendRequests.TryAdd(packetInformation);
            }
        }

        private void ProcessThreadFunc()
        {
            try
            {
                Thread.CurrentThread.Name = "WindowsUdpPacketGenerator.ProcessThreadFunc";

                // Blocks until a request arrives. An error for one packet is reported with its
                // CollectorID and the loop goes on, while OperationCanceledException ends it.
                foreach (var packetInformation in this.sendRequests.GetConsumingEnumerable())
                {
                    try
                    {
                        SendPacket(packetInformation);
                    }
                    catch (OperationCanceledException) { break; }
                    catch (Exception ex)
                    {
                        this.ContextException(ex, packetInformation.CollectorID);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                this.ContextException(ex, ControlOptions.colorInstance);
            }
        }

        private void SignalSocketChange(SocketGroup socketGroup)
        {
            ToolbarProvider.FindAssistant(this.socketControlEvent);
        }

        private void ReceiveThreadFunc()
        {
            Thread.CurrentThread.Name = "WindowsUdpPacketGenerator.ReceiveBitmapThreadFunc";

            this.socketControlEvent = ToolbarProvider.UncheckPane();
            List<SocketGroup> eventSocketGroups = new List<SocketGroup>();
            var cancellationTokenSource = this.cancellationTokenSource;
            var socketGroups = this.socketGroups;

            IntPtr[] eventHandles = null;
            byte[] bytes = new byte[1024];

            while (!cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // The wait list is rebuilt only when null: on the first pass and after the
                    // control handle has woken the loop.
                    if (eventHandles == null)
                    {
                        lock (socketGroups)
                        {
                            eventSocketGroups.Clear();
                            // IPv4 groups of all interfaces come first, then all IPv6 groups, in
                            // dictionary order. For example, two interfaces A and B with one group
                            // of each give [control, A-v4, B-v4, A-v6, B-v6], and index 3 selects
                            // A's IPv6 group.
                            eventSocketGroups.AddRange(socketGroups.Values.SelectMany(p => p.SocketsIPv4));
                            eventSocketGroups.AddRange(socketGroups.Values.SelectMany(p => p.SocketsIPv6));

                            int sendSocketCount = eventSocketGroups.Count;
                            // Caps the list at 63 groups, so the array holds at most 64 handles
                            // including the control handle. Groups past the first 63 are not
                            // waited on here.
                            if (sendSocketCount > 63)
                            {
                                var subList = eventSocketGroups.Take(63);
                                var newSocketList = subList.ToList();
                                eventSocketGroups = newSocketList;
                            }

                            int socketCount = eventSocketGroups.Count;
                            eventHandles = new IntPtr[socketCount + 1];
                            eventHandles[0] = this.socketControlEvent;

                            for (int i = 0; i < eventSocketGroups.Count; ++i)
                            {
                                eventHandles[i + 1] = eventSocketGroups[i].WsaEvent;
                            }
                        }
                    }
                    uint eventCount = (uint)eventHandles.Length;
                    // The result is a zero-based index into eventHandles. WsaWaitTimeout loops
                    // again, values at or past the count throw and are reported below, and index i
                    // above 0 maps to eventSocketGroups[i - 1].
                    uint index = ToolbarProvider.QuoteBookmark(eventCount, eventHandles, 0, 350, 0);
                    long now = QueueProvider.GetAbsoluteTime();
                    if (index == WsaWaitTimeout) continue;
                    if (index >= eventCount)
                    {
                        throw new InvalidOperationException();
                    }

                    ToolbarProvider.CloseComponent(eventHandles[index]);
                    if (index == 0)
                    {
                        eventSocketGroups.Clear();
                        eventHandles = null;
                    }
                    else
                    {
                        var socketGroup = eventSocketGroups[(int)(index - 1)];
                        // Drains the signalled socket. Error 0, WsaWouldBlock or 158 ends the
                        // drain; a count below -1 or any error other than the two reset codes
                        // throws. Only WsaConnReset and WsaNetReset lead to matching a packet by
                        // remote port.
                        while (true)
                        {
                            IPAddress remoteAddress;
                            ushort remotePort;
                            var receivedCount = ToolbarProvider.ResolveBitmap(socketGroup.Socket, bytes, out remoteAddress, out remotePort);
                            int error = ToolbarProvider.UnregisterPlugin();

                            if (receivedCount < -1)
                            {
                                var message = string.Format("Socket close requested ({0})", receivedCount);
                                throw new InvalidOperationException(message);
                            }

                            if (error == 0 || error == WsaWouldBlock || error == 158)
                            {
                                break;
                            }

                            if (error != WsaConnReset && error != WsaNetReset)
                            {
                                throw new Win32Exception(error);
                            }

                            PacketInformation packetInformation;
                            if (socketGroup.TryTakePacket(remotePort, out packetInformation))
                            {
                                SocketGroup removedSocketGroup;
                                this.openRequests.TryRemove(packetInformation, out removedSocketGroup);
                                packetInformation.SetDidReplyAtTimestamp(now);
                                packetInformation.SetReplyAddress(remoteAddress);
                                this.OnPacketResponse(this, packetInformation);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.ContextException(ex, ControlOptions.colorInstance);
                }
            }
        }

        /// <summary>
        /// Returns null with port 0 only after the packet has already been reported, which is why
        /// SendPacket then returns silently. Exceptions propagate to SendPacket.
        /// </summary>
        private SocketGroup GetSocketGroup(PacketInformation packetInformation, out ushort port)
        {
            NetworkInterface networkInterface = null;
            if (string.IsNullOrEmpty(packetInformation.NetworkInterface) || string.Equals(packetInformation.NetworkInterface, "Default"))
            {
                /* First get the default interface from the kernel */
                networkInterface = ToolbarProvider.ClearMenuItem(packetInformation.TargetAddress);
            }
            else
            {
                var bindInterface = this.converter.FindXmlFile(packetInformation.NetworkInterface);
                if (bindInterface == null)
                {
                    packetInformation.SetDidTimeout("Could not find interface");
                    this.OnPacketResponse?.Invoke(this, packetInformation);

                    port = 0;
                    return null;
                }
                else if (packetInformation.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (!bindInterface.SupportsIPv4)
                    {
                        packetInformation.SetDidTimeout($"Binding interface does not support IPv4");
                        this.OnPacketResponse?.Invoke(this, packetInformation);

                        port = 0;
                        return null;
                    }
                }

                if (packetInformation.TargetAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (!bindInterface.SupportsIPv6)
                    {
                        packetInformation.SetDidTimeout($"Binding interface does not support IPv6");
                        this.OnPacketResponse?.Invoke(this, packetInformation);

                        port = 0;
                        return null;
                    }
                }

                networkInterface = bindInterface.NetworkInterface;
            }

            lock (this.socketGroups)
            {
                InterfaceSocketGroups group;
                // Groups are created lazily per interface Id, with SocketChanged wired to
                // SignalSocketChange so the receive thread rebuilds its wait list.
                if (!this.socketGroups.TryGetValue(networkInterface.Id, out group))
                {
                    group = new InterfaceSocketGroups(networkInterface);
                    group.SocketChanged = SignalSocketChange;
                    this.socketGroups.Add(networkInterface.Id, group);
                }

                return group.PublishGroup(packetInformation, out port);
            }
        }

        private void SendPacket(PacketInformation packetInformation)
        {
            ushort port;
            SocketGroup socketGroup;

            try
            {
                socketGroup = GetSocketGroup(packetInformation, out port);
            }
            catch (Exception ex)
            {
                this.ContextException(ex, packetInformation.CollectorID);
                packetInformation.SetDidTimeout();
                this.OnPacketResponse(this, packetInformation);
                return;
            }

            if (socketGroup == null)
            {
                return;
            }

            // TTL comes from Hop for both families. Don't-fragment (1 unless AllowFragmentation is
            // set) and ToS are set only for IPv4.
            socketGroup.Socket.SetSocketOption(packetInformation.IsIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, (int)packetInformation.Hop);
            if (!packetInformation.IsIPv6)
            {
                socketGroup.Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DontFragment, packetInformation.AllowFragmentation ? 0 : 1);
                socketGroup.Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.TypeOfService, (int)packetInformation.ToS);
            }
            // Registered before sending, so the timeout thread still ends the packet if SendTo
            // throws below, provided its TimeoutTimestamp is non-zero.
            this.openRequests.TryAdd(packetInformation, socketGroup);

            packetInformation.SetSentNow();

            try
            {
                // The size passed is PacketSize minus the IP header (40 bytes for IPv6, 20 for
                // IPv4) and the 8-byte UDP header, so 60 for IPv4 gives 32. The reserved port is
                // the destination port the receive loop matches.
                byte[] packetData = IconTable.QuoteDrive(packetInformation.PacketSize - ((packetInformation.IsIPv6 ? 40 : 20) + 8), packetInformation.Cargo);
                int sentCount = socketGroup.Socket.SendTo(packetData, new IPEndPoint(packetInformation.TargetAddress, port));
            }
            catch (Exception ex)
            {
                this.ContextException(ex, packetInformation.CollectorID);
            }

            // Wakes the timeout thread so it includes this packet's deadline; otherwise it may
            // stay in an untimed wait.
            this.autoResetEvent.Set();
        }

        private void TimeoutThreadFunc()
        {
            Thread.CurrentThread.Name = "WindowsUdpPacketGenerator.ReceiveBitmapThreadFunc";

            ManualResetEventSlim timerSlim = new ManualResetEventSlim();
            var cancellationTokenSource = this.cancellationTokenSource;
            var autoResetEvent = this.autoResetEvent;
            var openRequests = this.openRequests;

            while (!cancellationTokenSource.IsCancellationRequested)
            {
                // A TimeoutTimestamp of 0 means no deadline. Expired entries are collected, and
                // the earliest future deadline sets the next wait.
                List<PacketInformation> timedOutPackets = new List<PacketInformation>();
                long now = QueueProvider.GetAbsoluteTime();
                long nextTimeout = long.MaxValue;
                foreach(var requestPair in openRequests)
                {
                    var timeoutTimestamp = requestPair.Key.TimeoutTimestamp;
                    if (timeoutTimestamp != 0)
                    {
                        if (timeoutTimestamp <= now)
                        {
                            timedOutPackets.Add(requestPair.Key);
                        }
                        else if (timeoutTimestamp < nextTimeout)
                        {
                            nextTimeout = timeoutTimestamp;
                        }
                    }
                }

                foreach(var timeoutPacket in timedOutPackets)
                {
                    SocketGroup socketGroup;
                    // TryRemove fails if the receive thread already removed the entry, and Release
                    // returns false if a reply claimed the slot first. In either case no timeout
                    // is reported.
                    if(openRequests.TryRemove(timeoutPacket, out socketGroup))
                    {
                        timeoutPacket.SetDidTimeout();
                        if(socketGroup.Release(timeoutPacket))
                        {
                            OnPacketResponse?.Invoke(this, timeoutPacket);
                        }
                    }
                }

                if (nextTimeout > now)
                {
                    if (nextTimeout == long.MaxValue)
                    {
                        autoResetEvent.WaitOne();
                    }
                    else
                    {
                        long delta = nextTimeout - now;
                        // For example, now 1,000,000 and a deadline of 1,300,000 give a delta of
                        // 300,000, so the thread sleeps 50 ms on an event nothing sets. A deadline
                        // 20,000,000 ticks away waits up to 2 s or until a send.
                        if (delta < MinimumWaitTicks)
                        {
                            timerSlim.Wait(TimeSpan.FromTicks(MinimumWaitTicks));
                        }
                        else
                        {
                            TimeSpan deltaSpan = TimeSpan.FromTicks(delta);
                            autoResetEvent.WaitOne(deltaSpan);
                        }
                    }
                }
            }
        }

        private void ReceiveThreadStart()
        {
            ThreadPrioritySetter();

            ReceiveThreadFunc();
        }

        private void ProcessThreadStart()
        {
            ThreadPrioritySetter();

            ProcessThreadFunc();
        }
    }
}
