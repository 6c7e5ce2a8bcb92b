/*
 * Sends ICMP echo requests to IPv4 and IPv6 targets over native socket handles and matches the
 * replies to the requests that caused them. SendPackets validates each request and queues it on
 * pendingRequests. A sender thread then gives it a 16-bit sequence number, records it in
 * waitingRequests under that number, sets the hop count and transmits it. Receiver threads queue
 * each incoming datagram with its arrival time on receivedPackets; a reply thread parses these and
 * completes the matching waiting request, while a timeout thread completes requests whose deadline
 * has passed. A request in waitingRequests is reported through OnPacketResponse by whichever
 * thread removes it, so at most once. SendPackets rejects requests before Start because the
 * support flags are only set there, and Stop ends the loops by completing both queues and
 * cancelling the shared token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Utils;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// A <see cref="IPacketGenerator"/> implementation using POSIX sockets via DllImport.
    /// </summary>
    public partial class IcmpSocketsPInvoke : IPacketGenerator
    {
        public const string GeneratorName = "IcmpSocketsPInvoke";

        private const short MinimumIPv4PacketSize = 28;
        private const short MinimumIPv6PacketSize = 48;
        private const int DarwinInterNetworkV6 = 30;

        /// <summary>
        /// True once more than 10 validated requests are queued but not yet taken by the sender
        /// thread; the count drops as the sender dequeues, not when replies arrive.
        /// </summary>
        public bool IsOverScheduled => pendingRequests.Count > 10;

        private decimal packetsSent;
        public decimal PacketsSent
        {
            get => packetsSent;
            set => packetsSent = value;
        }

        /// <summary>
        /// Invoked with no null check at the start of the sender thread and of each receiver
        /// thread, so it must be assigned before Start.
        /// </summary>
        private Action threadPrioritySetter;
        public Action ThreadPrioritySetter
        {
            get => threadPrioritySetter;
            set => threadPrioritySetter = value;
        }

        private EventHandler<Seldevel.PacketGenerator.PacketInformation> onPacketResponse;
        public event EventHandler<Seldevel.PacketGenerator.PacketInformation> OnPacketResponse
        {
            // Lock-free subscribe: the new delegate is combined with the current one and published
            // only if no other thread replaced the field meanwhile; otherwise the field is reread
            // and the step retried. Remove below and both ContextException accessors use the same
            // pattern.
            add
            {
                EventHandler<Seldevel.PacketGenerator.PacketInformation> original;
                EventHandler<Seldevel.PacketGenerator.PacketInformation> combined;
                do
                {
                    original = this.onPacketResponse;
                    combined = (EventHandler<Seldevel.PacketGenerator.PacketInformation>)Delegate.Combine(original, value);
                }
                while (Interlocked.CompareExchange(ref this.onPacketResponse, combined, original) != original);
            }
            remove
            {
                EventHandler<Seldevel.PacketGenerator.PacketInformation> original;
                EventHandler<Seldevel.PacketGenerator.PacketInformation> remaining;
                do
                {
                    original = this.onPacketResponse;
                    remaining = (EventHandler<Seldevel.PacketGenerator.PacketInformation>)Delegate.Remove(original, value);
                }
                while (Interlocked.CompareExchange(ref this.onPacketResponse, remaining, original) != original);
            }
        }

        /// <summary>
        /// Backing delegate for ContextException; outside SendPackets it is invoked directly without
        /// a null check, so a failure raised there before any subscriber is added throws
        /// NullReferenceException.
        /// </summary>
        private ContextEventArgs contextException;
        public event ContextEventArgs ContextException
        {
            add
            {
                ContextEventArgs original;
                ContextEventArgs combined;
                do
                {
                    original = this.contextException;
                    combined = (ContextEventArgs)Delegate.Combine(original, value);
                }
                while (Interlocked.CompareExchange(ref this.contextException, combined, original) != original);
            }
            remove
            {
                ContextEventArgs original;
                ContextEventArgs remaining;
                do
                {
                    original = this.contextException;
                    remaining = (ContextEventArgs)Delegate.Remove(original, value);
                }
                while (Interlocked.CompareExchange(ref this.contextException, remaining, original) != original);
            }
        }

        /// <summary>
        /// Only the descriptor-flags query is used; IsSocketUsable treats a result of 0 as a live
        /// descriptor.
        /// </summary>
        private enum FcntlCommand
        {
            GetDescriptorFlags = 1
        }

        [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
        private static extern int Fcntl(IntPtr socket, FcntlCommand command);

        /// <summary>
        /// Compared against Marshal.GetLastWin32Error in the hop setters to choose how a failed
        /// option call is recovered.
        /// </summary>
        private enum ErrorNumber
        {
            BadFileDescriptor = 9,
            InvalidArgument = 22,
            ResourceUnavailable = 35
        }

        /// <summary>
        /// When ConnectionSite.AllocateFile is set, IPv6 sockets use family value 30 instead of the
        /// .NET InterNetworkV6 value, and the initial sockets are datagram rather than raw. Both
        /// choices are fixed when the type loads.
        /// </summary>
        private static readonly AddressFamily ipv6AddressFamily = ConnectionSite.AllocateFile ? (AddressFamily)DarwinInterNetworkV6 : AddressFamily.InterNetworkV6;
        private static readonly SocketType rawSocketType = ConnectionSite.AllocateFile ? SocketType.Dgram : SocketType.Raw;

        private bool supportsIPv4;
        public bool SupportsIPv4
        {
            get => supportsIPv4;
            private set => supportsIPv4 = value;
        }

        private bool supportsIPv6;
        public bool SupportsIPv6
        {
            get => supportsIPv6;
            private set => supportsIPv6 = value;
        }

        /// <summary>
        /// Validated requests waiting for the sender thread; after CompleteAdding in Stop, further
        /// Add calls throw, and SendPackets reports that through ContextException.
        /// </summary>
        private BlockingCollection<PacketInformation> pendingRequests = new BlockingCollection<Seldevel.PacketGenerator.PacketInformation>();
        /// <summary>
        /// Datagrams handed from the receiver threads to the reply thread in arrival order.
        /// </summary>
        private BlockingCollection<ReceivedPacket> receivedPackets = new BlockingCollection<IcmpSocketsPInvoke.ReceivedPacket>();
        /// <summary>
        /// Requests that are sent and awaiting an outcome, keyed by ICMP sequence number. The reply
        /// loop, the timeout loop and the send-failure path each finish a request through
        /// TryRemove, so only the thread that wins the removal reports it.
        /// </summary>
        private ConcurrentDictionary<ushort, PacketInformation> waitingRequests = new ConcurrentDictionary<ushort, Seldevel.PacketGenerator.PacketInformation>();
        private ushort nextSequence;
        /// <summary>
        /// Low 16 bits of the process id, e.g. process 70000 gives 4464; replies carrying any other
        /// identifier are ignored.
        /// </summary>
        private ushort identifier;
        private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Wakes the timeout loop. The sender sets it after each successful send so waitingRequests
        /// is rescanned, and Stop sets it so the loop can exit.
        /// </summary>
        private readonly AutoResetEvent timeoutSignal = new AutoResetEvent(false);
        private CancellationToken cancellationToken;
        private IntPtr ipv4Socket = IntPtr.Zero;
        private IntPtr ipv6Socket = IntPtr.Zero;
        private bool isRunning;
        /// <summary>
        /// Built once in Start with this identifier and the default payload but no sequence number,
        /// and sent ahead of target-probe requests.
        /// </summary>
        private byte[] ipv4ProbePacket;
        private byte[] ipv6ProbePacket;
        /// <summary>
        /// Waited on for up to 30 ms after a probe packet is sent.
        /// </summary>
        private ManualResetEventSlim probeReplyEvent = new ManualResetEventSlim();

        public void EnsureStarted()
        {
            if (!isRunning)
            {
                Start();
            }
        }

        /// <summary>
        /// Opens the ICMP sockets (raw, or datagram where raw sockets are refused), builds the
        /// probe packets and starts the send, receive, reply and timeout loops.
        /// </summary>
        public void Start()
        {
            if (isRunning)
            {
                return;
            }

            // Runs before any native socket call is made.
            InitializeWinsock();
            this.identifier = (ushort)Environment.ProcessId;
            this.cancellationToken = this.cancellationSource.Token;
            this.ipv4Socket = TemplateTable.CloseServer(rawSocketType);
            this.ipv6Socket = TemplateTable.IncreasePane(rawSocketType);
            // Checks the returned handles; an unusable handle is handed to IsSocketUsable's
            // release path, and the receiver thread for its family is not started below.
            SupportsIPv4 = IsSocketUsable(this.ipv4Socket);
            SupportsIPv6 = IsSocketUsable(this.ipv6Socket);
            this.ipv4ProbePacket = new IcmpProtocol.Icmpv4Packet { Type = IcmpProtocol.Icmpv4Type.EchoRequest, Identifier = this.identifier, Data = new byte[IcmpProtocol.DefaultPayloadLength] }.ToBytes();
            this.ipv6ProbePacket = new IcmpProtocol.Icmpv6Packet { Type = IcmpProtocol.Icmpv6Type.EchoRequest, Identifier = this.identifier, Data = new byte[IcmpProtocol.DefaultPayloadLength] }.ToBytes();
            // Set before the threads start, so a second Start call returns early.
            isRunning = true;

            // The sender, timeout and reply loops always run. Each loop gets its own background
            // thread, so none of them keeps the process alive.
            var loops = new List<ThreadStart> { RunSender, RunTimeoutLoop, RunReplyLoop };
            if (SupportsIPv4)
                loops.Add(RunIPv4Receiver);
            if (SupportsIPv6)
                loops.Add(RunIPv6Receiver);
            foreach (var loop in loops)
                new Thread(loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (!isRunning)
            {
                return;
            }

            isRunning = false;

            // Completing both queues lets the consuming loops in the sender and reply threads end
            // once drained, and makes later SendPackets calls fail with a reported exception.
            this.receivedPackets.CompleteAdding();
            this.pendingRequests.CompleteAdding();

            // Cancellation ends the while loops of the timeout and receiver threads; the signal
            // wakes the timeout loop if it is blocked waiting for a new request.
            this.cancellationSource.Cancel();
            this.timeoutSignal.Set();

            TemplateTable.EnableVector(this.ipv4Socket);
            TemplateTable.EnableVector(this.ipv6Socket);
        }

        /// <summary>
        /// On Windows, creates and disposes a managed UDP socket so the runtime's own socket setup
        /// has run before the native calls; any exception from that is swallowed.
        /// </summary>
        private void InitializeWinsock()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) { }
                }
                catch { }
            }
        }

        /// <summary>
        /// Checks each request against the family support flags and the minimum size, then queues
        /// it. A rejected request is reported through ContextException with its CollectorID and
        /// does not stop the remaining ones.
        /// </summary>
        public void SendPackets(params Seldevel.PacketGenerator.PacketInformation[] packetRequests)
        {
            foreach (Seldevel.PacketGenerator.PacketInformation rq in packetRequests)
            {
                try
                {
                    switch (rq.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            if (!SupportsIPv4)
                            {
                                throw new Exception("Target address type is IPv4, but IPv4 is not supported on this system.");
                            }

                            // 28 is a 20-byte IPv4 header plus an 8-byte ICMP header, so e.g.
                            // PacketSize 64 leaves 36 bytes for the payload built in SendIPv4.
                            if (rq.PacketSize < MinimumIPv4PacketSize)
                            {
                                throw new ArgumentException("For IPv4, minimum payload size is " + MinimumIPv4PacketSize);
                            }

                            break;

                        case AddressFamily.InterNetworkV6:
                            if (!SupportsIPv6)
                            {
                                throw new Exception("Target address type is IPv6, but IPv6 is not supported on this system.");
                            }

                            // 48 is a 40-byte IPv6 header plus an 8-byte ICMPv6 header, so
                            // PacketSize 48 leaves a zero-length payload.
                            if (rq.PacketSize < MinimumIPv6PacketSize)
                            {
                                throw new ArgumentException("For IPv6, minimum payload size is " + MinimumIPv6PacketSize);
                            }

                            break;

                        default:
                            throw new ArgumentException("Target address type is unsupported: " + rq.TargetAddress.AddressFamily + ".");
                    }

                    this.pendingRequests.Add(rq);
                }
                catch (Exception ex)
                {
                    this.contextException?.Invoke(ex, rq.CollectorID);
                }
            }
        }

        /// <summary>
        /// Completes requests whose TimeoutTimestamp has passed, then sleeps until the earliest
        /// remaining deadline. A request with a timestamp of 0 is skipped, so it never times out
        /// here.
        /// </summary>
        private void RunTimeoutLoop()
        {
            TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(56078));

            ManualResetEventSlim mres = new ManualResetEventSlim();

            while (!cancellationToken.IsCancellationRequested)
            {
                List<ushort> timedOutKeys = new List<ushort>();
                long now = QueueProvider.GetAbsoluteTime();
                long nextAwakening = Int64.MaxValue;

                // Enumerating a ConcurrentDictionary while other threads add and remove entries is
                // allowed; entries changed during the scan may or may not be seen.
                foreach (KeyValuePair<ushort, PacketInformation> rq in this.waitingRequests)
                {
                    long timeoutTimestamp = rq.Value.TimeoutTimestamp;

                    if (timeoutTimestamp == 0)
                    {
                        continue;
                    }

                    if (timeoutTimestamp <= now)
                    {
                        timedOutKeys.Add(rq.Key);
                    }
                    else if (timeoutTimestamp < nextAwakening)
                    {
                        nextAwakening = timeoutTimestamp;
                    }
                }

                // Keys are collected first and removed afterwards. TryRemove fails if a reply
                // arrived in between, and in that case the reply thread has already reported the
                // request.
                foreach (ushort timedOut in timedOutKeys)
                {
                    if (this.waitingRequests.TryRemove(timedOut, out PacketInformation request))
                    {
                        request.SetDidTimeout();
                        this.onPacketResponse?.Invoke(this, request);
                    }
                }

                // Example with now = 1,000,000 ticks: a deadline of 1,300,000 gives a diff of
                // 300,000, under 500,000, so the thread sleeps a fixed 50 ms. A deadline of
                // 9,000,000 gives a wait of up to 0.8 s, which a new send or Stop can cut short.
                if (nextAwakening > now)
                {
                    if (nextAwakening == Int64.MaxValue)
                    {
                        // With no pending deadlines, this blocks until the sender or Stop sets the
                        // signal.
                        this.timeoutSignal.WaitOne();
                    }
                    else
                    {
                        long diff = nextAwakening - now;

                        if (diff < 500000) // < 50 ms
                        {
                            // mres is never set, so this is a plain 50 ms sleep that the timeout
                            // signal cannot interrupt.
                            mres.Wait(TimeSpan.FromTicks(500000));
                        }
                        else
                        {
                            TimeSpan timeOut = TimeSpan.FromTicks(diff);
                            this.timeoutSignal.WaitOne(timeOut);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drains pendingRequests on the sender thread until Stop completes the queue. Each request
        /// is entered into waitingRequests before it is transmitted, so a reply that arrives at
        /// once can already be matched.
        /// </summary>
        private void RunSendLoop()
        {
            TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(56147));

            try
            {
                int errorCode = 0;
                bool hopSet = true;
                bool packetSent = true;

                foreach (PacketInformation rq in this.pendingRequests.GetConsumingEnumerable())
                {
                    // Sequences run from 1 to 65535 and then wrap to 1, so 0 is never used; a
                    // number still waiting from a previous cycle makes TryAdd fail, and that
                    // request is reported as failed.
                    ushort sequence = ++this.nextSequence;
                    if (this.nextSequence == UInt16.MaxValue)
                    {
                        this.nextSequence = 0;
                    }

                    if (!this.waitingRequests.TryAdd(sequence, rq))
                    {
                        rq.SetDidTimeout("Could not add packet to waiting requests.");
                        this.onPacketResponse?.Invoke(this, rq);
                        continue;
                    }

                    // Only IPv4 and IPv6 requests get through SendPackets, so anything else
                    // reaching this point is IPv6.
                    if (rq.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // The send is attempted only if the hop count was applied; hopSet records
                        // which step failed, for the message below.
                        if (hopSet = SetIPv4Hop(rq.Hop, ref errorCode))
                        {
                            packetSent = SendIPv4(rq, sequence, ref errorCode);
                        }
                    }
                    else
                    {
                        if (hopSet = SetIPv6Hop(rq.Hop, ref errorCode))
                        {
                            packetSent = SendIPv6(rq, sequence, ref errorCode);
                        }
                    }

                    if (packetSent & hopSet)
                    {
                        this.timeoutSignal.Set();
                    }
                    else
                    {
                        // On failure the request is withdrawn and reported with a message such as
                        // "setting hop number (IPv4) failed with error code 22."; if a reply or
                        // timeout already removed it, nothing more is reported.
                        if (this.waitingRequests.TryRemove(sequence, out PacketInformation untransmittable))
                        {
                            string failedDuring = (hopSet ? "sending packet" : "setting hop number") + " (" +
                                (rq.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? "IPv4" : "IPv6") + ") failed with error code " + errorCode + ".";

                            rq.SetDidTimeout(failedDuring);
                            this.onPacketResponse?.Invoke(this, rq);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// Builds an echo request carrying this process's identifier and the given sequence,
        /// applies the request's type-of-service and fragmentation options, and transmits it.
        /// Returns false with errorCode set when the native send returns -1, or with -1 when an
        /// exception was reported.
        /// </summary>
        private bool SendIPv4(PacketInformation request, ushort sequence, ref int errorCode)
        {
            try
            {
                IcmpProtocol.Icmpv4Packet packet = new IcmpProtocol.Icmpv4Packet
                {
                    Type = IcmpProtocol.Icmpv4Type.EchoRequest,
                    Code = 0,
                    Identifier = this.identifier,
                    SequenceNumber = sequence,
                    Data = IconTable.QuoteDrive(request.PacketSize - MinimumIPv4PacketSize, request.Cargo)
                };
                byte[] bytes = packet.ToBytes();

                // Under ConnectionSite.NavigateControl, a target-probe request first sends the
                // prebuilt probe packet with hop count 1, then waits up to 30 ms on
                // probeReplyEvent before the real packet goes out.
                if (ConnectionSite.NavigateControl)
                {
                    if (request.IsTargetProbe)
                    {
                        int probeError = 0;
                        SetIPv4Hop((ushort)1, ref probeError);

                        TemplateTable.RegisterComponent(this.ipv4Socket, this.ipv4ProbePacket, request.TargetAddress, AddressFamily.InterNetwork);
                        this.probeReplyEvent.Wait(30);
                    }
                }

                int typeOfService = (int)request.ToS;
                TemplateTable.GenerateEditor(
                    this.ipv4Socket,
                    SocketOptionLevel.IP,
                    SocketOptionName.TypeOfService,
                    ref typeOfService, 4);

                // AllowFragmentation false sets the don't-fragment option to 1 and true clears it;
                // the return values of both option calls are not checked.
                int dontFragment = request.AllowFragmentation ? 0 : 1;
                TemplateTable.GenerateEditor(
                    this.ipv4Socket,
                    SocketOptionLevel.IP,
                    SocketOptionName.DontFragment,
                    ref dontFragment, 4);

                // Marked as sent just before the native send, so the recorded time does not
                // include packet building or option setup.
                request.SetSentNow();

                if (TemplateTable.RegisterComponent(this.ipv4Socket, bytes, request.TargetAddress, AddressFamily.InterNetwork) == -1)
                {
                    errorCode = Marshal.GetLastWin32Error();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.contextException(ex, request.CollectorID);
                // -1 separates a caught exception from an errno in the failure message built by
                // the send loop.
                errorCode = -1;
                return false;
            }
        }

        /// <summary>
        /// Works like SendIPv4 for IPv6, except that no type-of-service or fragmentation options
        /// are set.
        /// </summary>
        private bool SendIPv6(PacketInformation request, ushort sequence, ref int errorCode)
        {
            try
            {
                IcmpProtocol.Icmpv6Packet packet = new IcmpProtocol.Icmpv6Packet
                {
                    Type = IcmpProtocol.Icmpv6Type.EchoRequest,
                    Code = 0,
                    Identifier = this.identifier,
                    SequenceNumber = sequence,
                    Data = IconTable.QuoteDrive(request.PacketSize - MinimumIPv6PacketSize, request.Cargo)
                };
                byte[] bytes = packet.ToBytes();

                if (ConnectionSite.NavigateControl)
                {
                    if (request.IsTargetProbe)
                    {
                        int probeError = 0;
                        SetIPv6Hop((ushort)1, ref probeError);
                        TemplateTable.RegisterComponent(this.ipv6Socket, this.ipv6ProbePacket, request.TargetAddress, AddressFamily.InterNetworkV6);
                        this.probeReplyEvent.Wait(30);
                    }
                }

                request.SetSentNow();

                if (TemplateTable.RegisterComponent(this.ipv6Socket, bytes, request.TargetAddress, AddressFamily.InterNetworkV6) == -1)
                {
                    errorCode = Marshal.GetLastWin32Error();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.contextException(ex, request.CollectorID);
                errorCode = -1;
                return false;
            }
        }

        /// <summary>
        /// Applies the hop value to the IPv4 socket. On failure, and only when
        /// ConnectionSite.NavigateControl is set, it tries to recover. For BadFileDescriptor or
        /// InvalidArgument it replaces the socket through CloseServer(SocketType.Raw) and retries
        /// the option once. For any other error it calls RecreateIPv4Socket and, if that replaced
        /// the socket, retries recursively; this stops because RecreateIPv4Socket returns false for
        /// a usable socket. errorCode keeps the first failure's value.
        /// </summary>
        private bool SetIPv4Hop(ushort hop, ref int errorCode)
        {
            int hopValue = hop;
            if (TemplateTable.GenerateEditor(this.ipv4Socket, SocketOptionLevel.IP, SocketOptionName.ReuseAddress, ref hopValue, 4) == -1)
            {
                errorCode = Marshal.GetLastWin32Error();

                if (ConnectionSite.NavigateControl)
                {
                    if (errorCode == (int)ErrorNumber.BadFileDescriptor || errorCode == (int)ErrorNumber.InvalidArgument)
                    {
                        this.ipv4Socket = TemplateTable.CloseServer(SocketType.Raw);
                        return TemplateTable.GenerateEditor(this.ipv4Socket, SocketOptionLevel.IP, SocketOptionName.ReuseAddress, ref hopValue, 4) != -1;
                    }
                    else if (RecreateIPv4Socket(ref this.ipv4Socket))
                    {
                        int retryError = 0;
                        return SetIPv4Hop(hop, ref retryError);
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors SetIPv4Hop for the IPv6 socket, except that after replacing the socket on
        /// BadFileDescriptor or InvalidArgument it retries through a recursive call instead of a
        /// single option call.
        /// </summary>
        private bool SetIPv6Hop(ushort hop, ref int errorCode)
        {
            int hopValue = hop;
            if (TemplateTable.GenerateEditor(this.ipv6Socket, SocketOptionLevel.IPv6, SocketOptionName.ReuseAddress, ref hopValue, 4) == -1)
            {
                errorCode = Marshal.GetLastWin32Error();

                if (ConnectionSite.NavigateControl)
                {
                    if (errorCode == (int)ErrorNumber.BadFileDescriptor || errorCode == (int)ErrorNumber.InvalidArgument)
                    {
                        this.ipv6Socket = TemplateTable.IncreasePane(SocketType.Raw);
                        int retryError = 0;
                        return SetIPv6Hop(hop, ref retryError);
                    }
                    else if (RecreateIPv6Socket(ref this.ipv6Socket))
                    {
                        int retryError = 0;
                        return SetIPv6Hop(hop, ref retryError);
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Receiver thread for the IPv4 socket. Each datagram with a non-negative read result is
        /// queued with its arrival time for RunReplyLoop, and the loop ends when the token is
        /// cancelled.
        /// </summary>
        private void RunIPv4ReceiveLoop()
        {
            TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(56403));

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A new buffer is used per datagram because the queued ReceivedPacket keeps a
                    // reference to it; bytes past the read length stay zero.
                    byte[] buffer = new byte[1024];
                    int read = TemplateTable.FindAction(this.ipv4Socket, AddressFamily.InterNetwork, buffer, out IPAddress sender, out ushort _);

                    // Timestamped as soon as the receive returns, so reply timing does not include
                    // the wait in the reply thread's queue.
                    long now = QueueProvider.GetAbsoluteTime();

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (read >= 0)
                    {
                        if (!this.receivedPackets.TryAdd(new ReceivedPacket(now, sender, buffer)))
                        {
                        }
                    }
                    else
                    {
                        int errnum = Marshal.GetLastWin32Error();
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    // Other exceptions are reported, and the loop carries on with the next
                    // receive.
                    this.contextException(ex, PackageScope.colorInstance);
                }
            }
        }

        /// <summary>
        /// Same as the IPv4 receiver, for the IPv6 socket; here an OperationCanceledException is
        /// reported through ContextException like any other exception.
        /// </summary>
        private void RunIPv6ReceiveLoop()
        {
            TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(56466));

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    byte[] buffer = new byte[1024];
                    int read = TemplateTable.FindAction(this.ipv6Socket, AddressFamily.InterNetworkV6, buffer, out IPAddress sender, out ushort _);

                    long now = QueueProvider.GetAbsoluteTime();

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (read >= 0)
                    {
                        if (!this.receivedPackets.TryAdd(new ReceivedPacket(now, sender, buffer)))
                        {
                        }
                    }
                    else
                    {
                        int errnum = Marshal.GetLastWin32Error();
                    }
                }
                catch (Exception ex)
                {
                    this.contextException(ex, PackageScope.colorInstance);
                }
            }
        }

        /// <summary>
        /// Parses queued datagrams and accepts only echo replies and time-exceeded messages. It
        /// reads the identifier and sequence at headerOffset + 4 and + 6, then completes the
        /// matching waiting request with the receive timestamp and sender address. Runs until Stop
        /// completes receivedPackets and the queue is drained.
        /// </summary>
        private void RunReplyLoop()
        {
            TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(56529));

            short headerOffset = 0;
            ushort sequence = 0;

            try
            {
                foreach (ReceivedPacket packet in this.receivedPackets.GetConsumingEnumerable())
                {
                    try
                    {
                        IPAddress fromAddress = packet.Address;
                        if (fromAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // For IPv4 the ICMP type is read at index 20, after a 20-byte IP
                            // header; for IPv6 it is read at index 0, so that buffer starts at the
                            // ICMP header.
                            IcmpProtocol.Icmpv4Type type = (IcmpProtocol.Icmpv4Type)packet.Buffer[20];
                            _ = packet.Buffer[21];

                            switch (type)
                            {
                                case IcmpProtocol.Icmpv4Type.EchoReply:
                                case IcmpProtocol.Icmpv4Type.TimeExceeded:
                                    // The offset from AttachReference is the base for the
                                    // identifier and sequence reads below.
                                    headerOffset = TemplateTable.AttachReference(type);
                                    break;

                                default:
                                    continue;
                            }
                        }
                        else if (fromAddress.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            IcmpProtocol.Icmpv6Type type = (IcmpProtocol.Icmpv6Type)packet.Buffer[0];
                            _ = packet.Buffer[1];

                            if (type != IcmpProtocol.Icmpv6Type.EchoReply && type != IcmpProtocol.Icmpv6Type.TimeExceeded)
                            {
                                continue;
                            }

                            headerOffset = TemplateTable.SplitPage(type);
                        }

                        // Read with BitConverter in host byte order; for an offset of 0, the
                        // identifier is bytes 4-5 and the sequence bytes 6-7.
                        ushort replyIdentifier = BitConverter.ToUInt16(packet.Buffer, headerOffset + 4);
                        sequence = BitConverter.ToUInt16(packet.Buffer, headerOffset + 6);

                        // ICMP messages carrying any other identifier are skipped, even when their
                        // sequence matches a waiting request.
                        if (replyIdentifier != this.identifier)
                        {
                            continue;
                        }

                        // A late reply after the timeout loop removed the entry, or a duplicate
                        // reply, finds nothing and is dropped.
                        if (this.waitingRequests.TryRemove(sequence, out PacketInformation request))
                        {
                            request.SetDidReplyAtTimestamp(packet.Timestamp);
                            request.SetReplyAddress(fromAddress);

                            this.onPacketResponse?.Invoke(this, request);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.contextException(ex, PackageScope.colorInstance);
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Returns where the echo header starts within an ICMPv6 message. This is 0 for echo
        /// request and reply (types 128 and 129). For error types 1-4 and any other type it is 48,
        /// which skips the 8-byte ICMPv6 header and the 40-byte IPv6 header of the quoted packet.
        /// </summary>
        private short GetIPv6HeaderOffset(IcmpProtocol.Icmpv6Type icmpV6Type)
        {
            byte type = (byte)icmpV6Type;

            if (type >= 1 && type <= 4)
            {
                return MinimumIPv6PacketSize;
            }

            if (type == 128 || type == 129)
            {
                return 0;
            }

            return MinimumIPv6PacketSize;
        }

        /// <summary>
        /// Replaces the socket with an ICMP datagram socket only when the current one fails
        /// IsSocketUsable. Returns true only if the replacement passes the same check, and false
        /// when the current socket was still usable.
        /// </summary>
        private bool RecreateIPv4Socket(ref IntPtr socket)
        {
            if (!IsSocketUsable(socket))
            {
                socket = TemplateTable.FreeSelection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);

                if (IsSocketUsable(socket))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as RecreateIPv4Socket for IPv6, using the platform-dependent ipv6AddressFamily.
        /// </summary>
        private bool RecreateIPv6Socket(ref IntPtr socket)
        {
            if (!IsSocketUsable(socket))
            {
                socket = TemplateTable.FreeSelection(ipv6AddressFamily, SocketType.Dgram, ProtocolType.IcmpV6);

                if (IsSocketUsable(socket))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With ConnectionSite.PublishGroup set, every handle counts as usable without a check.
        /// Otherwise a non-zero handle is usable when the descriptor-flags query returns 0. A
        /// handle that fails the query is passed to TemplateTable.EnableVector before false is
        /// returned, and a zero handle returns false directly.
        /// </summary>
        private bool IsSocketUsable(IntPtr socket)
        {
            if (ConnectionSite.PublishGroup)
            {
                return true;
            }

            if (!socket.Equals(IntPtr.Zero))
            {
                if (Fcntl(socket, FcntlCommand.GetDescriptorFlags) == 0)
                {
                    return true;
                }

                TemplateTable.EnableVector(socket);
            }

            return false;
        }

        /// <summary>
        /// Thread entry points: each applies ThreadPrioritySetter on its own thread before entering
        /// its loop, while the timeout and reply threads start their loops directly.
        /// </summary>
        private void RunIPv4Receiver()
        {
            ThreadPrioritySetter();
            RunIPv4ReceiveLoop();
        }

        private void RunIPv6Receiver()
        {
            ThreadPrioritySetter();
            RunIPv6ReceiveLoop();
        }

        private void RunSender()
        {
            ThreadPrioritySetter();
            RunSendLoop();
        }

        /// <summary>
        /// One received datagram, read-only after construction: its arrival timestamp, sender
        /// address and the full receive buffer.
        /// </summary>
        private class ReceivedPacket
        {
            public ReceivedPacket(long timestamp, IPAddress address, byte[] buffer)
            {
                Timestamp = timestamp;
                Buffer = buffer;
                Address = address;
            }

            private long timestamp;
            public long Timestamp
            {
                get => timestamp;
                private set => timestamp = value;
            }

            private byte[] buffer;
            public byte[] Buffer
            {
                get => buffer;
                private set => buffer = value;
            }

            private IPAddress address;
            public IPAddress Address
            {
                get => address;
                private set => address = value;
            }
        }
    }
}
