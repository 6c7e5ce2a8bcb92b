/*
 * Sends IPv4 and IPv6 ICMP echo requests and turns each reply into a task result. Each call queues
 * a send action and signals a dedicated sender thread, which issues the native request and then
 * waits alertably, so the native reply callback runs on that same thread and decodes the reply
 * buffer. Decoded results go to a blocking collection, which a second thread drains to complete
 * the callers' tasks. Each in-flight request is tracked in a locked set, so Dispose can free its
 * pinned memory and cancel it.
 */
namespace IxdaRex
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using CoreLib;

    /// <summary>
    /// Sends ICMP messages to one or more hosts.
    /// </summary>
    public class SymbolTable : ServerFactory, IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Both handles are opened when the object is constructed and are closed in Dispose.
        /// </summary>
        private IntPtr icmpHandle = DomainTable.QuoteDrive();
        private IntPtr icmp6Handle = DomainTable.NavigateControl();

        private CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// An AutoResetEvent folds several signals into one wake-up, which is why the sender drains
        /// the whole queue each time it wakes.
        /// </summary>
        private ConcurrentQueue<Action> sendQueue = new ConcurrentQueue<Action>();
        private AutoResetEvent sendSignal = new AutoResetEvent(false);

        private List<Task> workers = new List<Task>();
        /// <summary>
        /// The reply callback fills this on the sender thread and the completer thread drains it,
        /// so task completion happens off the sender thread.
        /// </summary>
        private BlockingCollection<PendingPing> completed = new BlockingCollection<PendingPing>();
        /// <summary>
        /// Guarded by locking the set itself. A ping stays here from the moment it is queued until
        /// its reply is processed, so Dispose can release the pinned handles and reply buffer of
        /// any ping whose reply never came.
        /// </summary>
        private HashSet<PendingPing> pending = new HashSet<PendingPing>();

        public SymbolTable()
        {
            var sender = new Task(this.RunSender, this.cancellation.Token, TaskCreationOptions.LongRunning);
            sender.Start();
            this.workers.Add(sender);

            var completer = new Task(this.RunCompleter, this.cancellation.Token, TaskCreationOptions.LongRunning);
            completer.Start();
            this.workers.Add(completer);
        }

        private void CompleteReplies()
        {
            Thread.CurrentThread.Name = MemoryConverter.PublishGroup(427);

            try
            {
                // The consuming enumeration blocks until an item arrives. Once the token is
                // cancelled it throws OperationCanceledException, which is caught below to end the
                // thread.
                foreach (var ping in this.completed.GetConsumingEnumerable(this.cancellation.Token))
                {
                    ping.Completion.SetResult(ping.Result);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void SendLoop()
        {
            Thread.CurrentThread.Name = MemoryConverter.PublishGroup(478);
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // The wait times out after 1000 ms, so cancellation is noticed even without a signal.
            // Any non-zero result, such as a timeout or a return after reply callbacks ran, simply
            // loops again.
            while (false == this.cancellation.IsCancellationRequested)
            {
                /* alertable wait, so reply callbacks run on this thread */
                if (0 == DomainTable.PublishGroup(this.sendSignal.SafeWaitHandle, 1000, true))
                {
                    Action sendAction;
                    // Cancellation is rechecked before each action, so Dispose stops further sends
                    // even while items are still queued.
                    while (!this.cancellation.IsCancellationRequested && this.sendQueue.TryDequeue(out sendAction))
                    {
                        sendAction();
                    }
                }
            }
        }
        
        private async void ObserveTask(Task task)
        {
            try
            {
                // Awaiting surfaces any exception from the abandoned send task, so it is written
                // to the console.
                await task;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Races the send against the caller's token. If the send finishes first, its result or
        /// exception is returned. If the token fires first, the send keeps running in the
        /// background and the caller gets a cancellation exception from awaiting the cancelled
        /// completion source.
        /// </summary>
        public async Task<GroupLoader> PublishGroup(IPAddress destination, IPAddress source, byte ttl, byte typeOfService, int timeout, byte[] data, CancellationToken cancellationToken)
        {
            var cancelled = new CancellationState();
            cancelled.Completion = new TaskCompletionSource<long>();
            var registration = cancellationToken.Register(
                cancelled.Cancel);

            try
            {
                var sendTask = this.PublishGroup(destination, source, ttl, typeOfService, timeout, data);

                /* handle cancellation */
                var finished = await Task.WhenAny(
                    sendTask,
                    cancelled.Completion.Task);

                if (finished == sendTask)
                {
                    /* completed -- maybe with an exception */
                    return await sendTask;
                }
                else
                {
                    /*
                    Cancelled -- the send task is still observed so that its
                    outcome is not lost.
                    */
                    this.ObserveTask(sendTask);
                }

                await cancelled.Completion.Task;

                return default(GroupLoader);
            }
            finally
            {
                // Disposing the registration stops a later cancellation of the token from reaching
                // this call's state.
                registration.Dispose();
            }
        }
        

        /// <summary>
        /// Builds all the state for one request and hands it to the sender thread. The returned
        /// task completes once the reply callback has run and the completer thread sets the result.
        /// </summary>
        public Task<GroupLoader> PublishGroup(IPAddress destination, IPAddress source, byte ttl, byte typeOfService, int timeout, byte[] data)
        {
            var state = new SendState();

            state.Owner = this;
            state.Data = data;
            state.Timeout = timeout;
            state.Ping = new PendingPing { Destination = destination };

            lock (this.pending)
            {
                this.pending.Add(state.Ping);
            }
            state.Ping.IsIPv4 = (destination.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            state.Ping.Completion = new TaskCompletionSource<GroupLoader>();

            // Stored in the ping so the delegate stays reachable while native code can still call
            // it.
            state.Ping.Callback = new ApcRoutine(state.OnReply);

            var options = default(IpOptionInformation);
            FunctionStack.PublishGroup(ref options);
            options.Ttl = ttl;
            options.Tos = typeOfService;
            state.Options = options;

            // The options and data are pinned so their addresses stay fixed until ProcessReply or
            // Dispose frees the handles. Pinning the options boxes a copy of the struct, and the
            // IPv6 send, which passes the options by reference, does not use that copy.
            state.Ping.OptionsHandle = GCHandle.Alloc(state.Options, GCHandleType.Pinned);
            state.Ping.DataHandle = GCHandle.Alloc(state.Data, GCHandleType.Pinned);

            state.ReplySize = (state.Ping.IsIPv4 ? DomainTable.nameAvailable : DomainTable.rootNode) + state.Data.Length + DomainTable.colorInstance + DomainTable.nextAddress;
            // This unmanaged buffer is freed in ProcessReply's finally block, or by Dispose if the
            // ping is still pending.
            state.Ping.ReplyBuffer = Marshal.AllocHGlobal(state.ReplySize);

            Action sendAction;
            if (state.Ping.IsIPv4)
            {
                var send = new IPv4Send();
                send.State = state;
                send.Destination = new AssistantStack(destination);
                send.Source = new AssistantStack(source);

                sendAction = send.Send;
            }
            else
            {
                var send = new IPv6Send();
                send.State = state;
                send.Destination = new WindowDesigner(destination);
                send.Source = new WindowDesigner(source);

                sendAction = send.Send;
            }

            this.sendQueue.Enqueue(sendAction);
            this.sendSignal.Set();

            return state.Ping.Completion.Task;
        }
        

        /// <summary>
        /// Runs on the sender thread as the native reply routine. It reads the reply struct that
        /// matches the address family, picks a round-trip time, builds the result and queues it for
        /// completion. Even if decoding throws, the finally block unregisters the ping and frees
        /// its pinned handles and reply buffer.
        /// </summary>
        private void ProcessReply(PendingPing ping)
        {
            try
            {
                ping.ReceivedTimestamp = Stopwatch.GetTimestamp();

                IPingReply reply;

                if (ping.IsIPv4)
                {
                    reply = (ActionConverter)Marshal.PtrToStructure(ping.ReplyBuffer, typeof(ActionConverter));
                }
                else
                {
                    reply = (MenuSettings)Marshal.PtrToStructure(ping.ReplyBuffer, typeof(MenuSettings));
                }

                // Converts Stopwatch ticks to 100 ns TimeSpan ticks. With a frequency of
                // 10,000,000 and a difference of 25,000 ticks, this gives 25,000 TimeSpan ticks,
                // or 2.5 ms.
                var measured = TimeSpan.FromTicks((long)((double)(ping.ReceivedTimestamp - ping.SentTimestamp) / (double)Stopwatch.Frequency * 1e7));
                var reported = TimeSpan.FromMilliseconds(reply.RoundtripTime);

                TimeSpan roundTrip;
                // A reported time of zero falls back to the measured time. A reported time within
                // 2 ms of the measured one keeps the finer measured value: reported 2 and measured
                // 2.5 gives 2.5. Otherwise the reported value wins: reported 10 and measured 2.5
                // gives 10.
                if (0 == reply.RoundtripTime)
                {
                    roundTrip = measured;
                }
                else if (Math.Abs(measured.TotalMilliseconds - reported.TotalMilliseconds) < 2) /* resolution is in ms you can't do better than that */
                {
                    roundTrip = measured;
                }
                else
                {
                    roundTrip = reported;
                }

                // Only a zero status or lockDisposed gives a result with the replier's address.
                // Any other status gives a result that carries just the destination and the status
                // text.
                if (reply.Status == 0 || reply.Status == AssistantProvider.lockDisposed)
                {
                    ping.Result = new GroupLoader(ping.Destination, new IPAddress(reply.Buffer), roundTrip, reply.Status.ToString());
                }
                else
                {
                    ping.Result = new GroupLoader(ping.Destination, reply.Status.ToString());
                }

                this.completed.TryAdd(ping);
            }
            finally
            {
                lock (this.pending)
                {
                    this.pending.Remove(ping);
                }
                ping.OptionsHandle.Free();
                ping.DataHandle.Free();
                Marshal.FreeHGlobal(ping.ReplyBuffer);
            }
        }

        /// <summary>
        /// Cancels the token and wakes the sender so it exits without waiting out its 1000 ms
        /// timeout, waits for both worker threads while ignoring their faults, then closes both
        /// ICMP handles. Results that were decoded but not yet delivered are set, and each ping
        /// still pending has its memory freed and its task cancelled.
        /// </summary>
        public void Dispose()
        {
            if (false == this.disposed)
            {
                this.cancellation.Cancel();
                this.sendSignal.Set();

                try
                {
                    Task.WaitAll(this.workers.ToArray());
                }
                catch (AggregateException)
                {
                }

                DomainTable.AllocateFile(this.icmpHandle);
                DomainTable.AllocateFile(this.icmp6Handle);

                PendingPing done;
                while (this.completed.TryTake(out done))
                {
                    done.Completion.TrySetResult(done.Result);
                }

                lock (this.pending)
                {
                    foreach (var ping in this.pending)
                    {
                        ping.OptionsHandle.Free();
                        ping.DataHandle.Free();
                        Marshal.FreeHGlobal(ping.ReplyBuffer);
                        ping.Completion.TrySetCanceled();
                    }
                    this.pending.Clear();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Sender thread
        /// </summary>
        private void RunSender()
        {
            this.SendLoop();
        }

        /// <summary>
        /// Completion thread
        /// </summary>
        private void RunCompleter()
        {
            this.CompleteReplies();
        }

        private class PendingPing
        {
            public TaskCompletionSource<GroupLoader> Completion;

            public IPAddress Destination;
            public bool IsIPv4;
            public IntPtr ReplyBuffer;
            public long ReceivedTimestamp;
            public long SentTimestamp;
            public ApcRoutine Callback;
            public GCHandle OptionsHandle;
            public GCHandle DataHandle;
            public GroupLoader Result;
        }

        private sealed class CancellationState
        {
            public TaskCompletionSource<long> Completion;

            internal void Cancel()
            {
                this.Completion.TrySetCanceled();
            }
        }

        private sealed class SendState
        {
            public SymbolTable Owner;
            public PendingPing Ping;
            public byte[] Data;
            public int ReplySize;
            public int Timeout;
            public IpOptionInformation Options;

            /// <summary>
            /// The native context, status block and reserved arguments are ignored; the ping held
            /// in this state identifies the request.
            /// </summary>
            internal void OnReply(uint context, IntPtr ioStatusBlock, uint reserved)
            {
                this.Owner.ProcessReply(this.Ping);
            }
        }

        private sealed class IPv4Send
        {
            public AssistantStack Source;
            public AssistantStack Destination;
            public SendState State;

            internal void Send()
            {
                DomainTable.FindXmlFile(this.State.Owner.icmpHandle, IntPtr.Zero, this.State.Ping.Callback, 0, this.Source, this.Destination, this.State.Ping.DataHandle.AddrOfPinnedObject(), (short)QueueScope.PublishGroup(this.State.Data), this.State.Ping.OptionsHandle.AddrOfPinnedObject(), this.State.Ping.ReplyBuffer, this.State.ReplySize, this.State.Timeout);
                // The sent timestamp is taken right after the native call returns, so the measured
                // round trip starts from that point.
                this.State.Ping.SentTimestamp = Stopwatch.GetTimestamp();
            }
        }

        private sealed class IPv6Send
        {
            public WindowDesigner Source;
            public WindowDesigner Destination;
            public SendState State;

            internal void Send()
            {
                // Unlike the IPv4 path, the addresses and options are passed by reference from
                // this object's fields rather than through the pinned options handle.
                DomainTable.DisableDatabase(this.State.Owner.icmp6Handle, IntPtr.Zero, this.State.Ping.Callback, 0, ref this.Source, ref this.Destination, this.State.Ping.DataHandle.AddrOfPinnedObject(), (short)QueueScope.PublishGroup(this.State.Data), ref this.State.Options, this.State.Ping.ReplyBuffer, this.State.ReplySize, this.State.Timeout);
                this.State.Ping.SentTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
