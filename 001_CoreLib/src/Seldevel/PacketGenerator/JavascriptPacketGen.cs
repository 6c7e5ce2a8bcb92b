using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using Jint;
using System.Threading.Tasks.Dataflow;
using System.Diagnostics;
using System.Collections.Generic;
using Jint.Native;
using Jint.Native.Object;
using Jint.Native.Function;
using System.Net;
using Newtonsoft.Json;
using Jint.Native.Json;
using System.Reflection;
using System.Linq;
using System.Net.Http;

namespace Seldevel.PacketGenerator
{
    public class JavascriptPacketGen : IPacketGenerator
    {
        public bool IsDebugging = false;
        protected bool _started = false;
        class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable
        {
            BlockingCollection<Tuple<SendOrPostCallback, object>> _queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public SingleThreadSynchronizationContext()
            {

                // The dedicated long-running thread drains the queue for the lifetime of this
                // context, so every posted callback runs in order on that one thread.
                var t = Task.Factory.StartNew(
                    ServiceQueue, // action to run
                    TaskCreationOptions.LongRunning // has lots of waiting, so dedicate a thread
                );
            }

            private void ServiceQueue()
            {
                // Blocks until work arrives and ends only after Dispose calls CompleteAdding.
                foreach (var workItem in _queue.GetConsumingEnumerable())
                {
                    workItem.Item1(workItem.Item2);
                }
            }

            /// <summary>
            /// Async continuations captured on this context land here, keeping script calls on the
            /// servicing thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                bool result = _queue.TryAdd(new Tuple<SendOrPostCallback, object>(d, state));
            }
            public override void Send(SendOrPostCallback d, object state)
            {
                base.Send(d, state);
            }

            public void Dispose()
            {
                _queue.CompleteAdding();
            }
        }

        private Engine _engine;
        private BufferBlock<PacketInformation> _packetRequests;
        private CancellationTokenSource _cancelToken;

        private ConcurrentExclusiveSchedulerPair _syncCtx;
        private PacketGenInfo _genInfo;
        private string _engineJsCode;

        public decimal PacketsSent { get; set; } = 0;

        public event CoreLib.ContextEventArgs ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;
        public event Action AboutToExecuteJSEngine;

        public Func<HttpClient> PlatformHttpClientFactory;

        public Action ThreadPrioritySetter { get; set; }
        public bool IsOverScheduled => false;

        public Engine Engine
        {
            get
            {
                return _engine;
            }
        }

        public Func<string> GetEngineJavascriptCode { get; set; }

        public JavascriptPacketGen(PacketGenInfo genInfo = null)
        {
            _genInfo = genInfo;

        }

        public void EnsureStarted()
        {
            if (!_started)
            {
                Start();
            }
        }

        public void Start()
        {
            if (_started)
                throw new Exception("Cannot start already started JavascriptPacketGenerator.");

            // GetEngineJavascriptCode must be set before Start; a null, empty or whitespace result
            // aborts before anything is marked started.
            _engineJsCode = GetEngineJavascriptCode();
            if (String.IsNullOrWhiteSpace(_engineJsCode))
                throw new Exception("Javascript code has not been downloaded from server yet.");

            _started = true;
            _cancelToken = new CancellationTokenSource();

            _packetRequests = new BufferBlock<PacketInformation>();

            _syncCtx = new ConcurrentExclusiveSchedulerPair();
            var x = new SingleThreadSynchronizationContext();

            // Installing the context before StartNew lets FromCurrentSynchronizationContext bind
            // the servicer to the single thread; this also replaces the caller thread's context.
            SynchronizationContext.SetSynchronizationContext(x);
            Task.Factory.StartNew(() => {

                // ThreadPrioritySetter must be assigned before Start, since it is invoked without
                // a null check.
                ThreadPrioritySetter();
                PacketSendServicer();

            }, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.FromCurrentSynchronizationContext());

            var allowedTypes = new Type[] {
                typeof(System.DateTime),
                typeof(System.TimeSpan),
                typeof(System.Diagnostics.Stopwatch),
                typeof(System.Math),
                typeof(System.Convert),
                typeof(System.Net.IPAddress)
            };

            _engine = new Engine(cfg =>
            {

                // Exposes the whole assemblies containing these types to scripts, not only the
                // listed types.
                cfg.AllowClr(allowedTypes.Select(t => t.GetTypeInfo().Assembly).ToArray());
                cfg.DebugMode(IsDebugging);
            });

            // Scripts can reach this object and its members as myDispatcher.
            _engine.SetValue("myDispatcher", this);
            _engine.SetValue("jsAwait", new Action<Task, Func<JsValue, JsValue[], JsValue>>(JsAwait));
            _engine.SetValue("consoleWriteLine", new Action<Object>(Console.WriteLine));
            _engine.SetValue("sendPacketResponse", new Action<PacketInformation>(p =>
            {
                OnPacketResponse(this, p);
            }));

            _engine.SetValue("customHttpRequest", new Func<HttpClient>(CreateNewHttpClient));

            if (AboutToExecuteJSEngine != null)
                AboutToExecuteJSEngine();

            // The script must define init and sendRequest; init runs once here, sendRequest once
            // per queued probe.
            _engine.Execute(_engineJsCode);

            var result = _engine.Invoke("init");
        }

        /// <summary>
        /// Node-style callback: (error, null) on failure, (null, result) on success. Reads Result
        /// by reflection, so a non-generic Task yields no such property and fails into the error
        /// branch.
        /// </summary>
        public async void JsAwait(Task task, Func<JsValue, JsValue[], JsValue> callback)
        {
            try
            {
                await task;

                var x = task.GetType().GetProperty("Result").GetValue(task);
                JsValue jsResult = JsValue.FromObject(_engine, x);

                try
                {
                    var jsReturn = callback(JsValue.Undefined, new JsValue[] { JsValue.Null, jsResult });

                } catch(Exception e)
                {
                    // An exception thrown by the script callback is reported, not fed back into
                    // the callback as an error.
                    ContextException(e, null);
                }


            }
            catch (Exception e)
            {
                var jsReturn = callback(JsValue.Undefined, new JsValue[] { JsValue.FromObject(_engine, e), JsValue.Null });
            }
        }

        public void Stop()
        {
            if (_started)
            {
                _started = false;
            }
            // Completing the buffer ends the servicer loop once queued requests drain; Stop before
            // Start throws because the buffer and token are still null.
            _packetRequests.Complete();
            _cancelToken.Cancel();
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var req in packetRequests)
            {
                bool result = _packetRequests.Post(req);
            }
        }

        /// <summary>
        /// Runs until the buffer completes; one request is handled at a time, so script calls never
        /// overlap.
        /// </summary>
        private async void PacketSendServicer()
        {
            try
            {
                while (await _packetRequests.OutputAvailableAsync())
                {
                    var packetResult = await _packetRequests.ReceiveAsync();

                    try
                    {
                        var result = _engine.Invoke("sendRequest", packetResult);
                    }
                    catch (Exception exc)
                    {
                        // A failed script call still produces a response, marked
                        // non-participating, so callers are not left waiting on it.
                        packetResult.SetNotParticipating();
                        OnPacketResponse(this, packetResult);
                        // Unwraps one level so the reported exception is the script-side cause
                        // rather than the invocation wrapper.
                        if (exc.InnerException != null)
                            exc = exc.InnerException;
                        ContextException(exc, packetResult.CollectorID);
                    }
                }
            }
            catch (Exception exc) when (exc is OperationCanceledException) { }
            catch (Exception exc)
            {
                ContextException(exc, null);
            }
        }

        /// <summary>
        /// Lets the host supply a preconfigured client; otherwise each call creates a new
        /// HttpClient.
        /// </summary>
        public HttpClient CreateNewHttpClient()
        {
            if (PlatformHttpClientFactory != null)
                return PlatformHttpClientFactory();

            return new HttpClient();
        }
    }
}
