/*
 * Runs network device discovery in one of two modes and reports results through events.
 * FindAssistant scans locally by starting the selected scanners against a new Process.
 * UnregisterPlugin asks a remote ping server to scan, then feeds the device data it pushes back
 * into the Process. Both modes share the same running flag, cancellation source and Process, so
 * CloseComponent tears down either mode. Found items, Process state changes, errors and start/stop
 * transitions are raised through the custom events, whose handler fields are updated without
 * locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Utils;
using System.Reactive.Threading.Tasks;
using CoreLib;

namespace CoreLib
{
	public partial class MethodScope : IDisposable
	{
		#region Public Members
        /// <summary>
        /// Filled in the constructor with the four scanner trees in the order subnet scan, mDNS,
        /// SSDP, ARP; CanStart and StartScanners read each tree's PublishGroup flag as whether that
        /// scanner is selected.
        /// </summary>
        public readonly ToolboxTree[] afw;
        public readonly ToolboxTree colorInstance = new ToolboxTree(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_DESC);
        public readonly ToolboxTree nextAddress = new ToolboxTree(Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_DESC);
        public readonly ToolboxTree rootNode = new ToolboxTree(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_DESC);
        public readonly ToolboxTree nameAvailable = new ToolboxTree(Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_DESC);
        private Action<Exception> engineError;
        private Action<ToolboxTree> scanItemFound;

        //------------------------------------------------------------------------------------------------------------
        //
        // Event: DeviceDiscoverEngineError
        //
        //------------------------------------------------------------------------------------------------------------
        public event Action<Exception> PublishGroup
		{
			add
			{
				Action<Exception> oldEventHandler = engineError;
				Action<Exception> newEventHandler;

				do
				{
					newEventHandler = oldEventHandler;
                    // Compare-and-swap loop: build the combined delegate from the value just read,
                    // and store it only if the field still holds that value; if another thread
                    // changed it in between, CompareExchange returns the newer value and the loop
                    // retries with it, so no concurrent add is lost.
                    Action<Exception> combinedEventHandler = DiskLoader.PublishGroup(Delegate.Combine(newEventHandler, value));
					oldEventHandler = System.Threading.Interlocked.CompareExchange<Action<Exception>>(ref engineError, combinedEventHandler, newEventHandler);
				}
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
			}
			remove
			{
				Action<Exception> oldEventHandler = engineError;
				Action<Exception> newEventHandler;

				do
				{
					newEventHandler = oldEventHandler;
                    // Same retry loop as add, using Delegate.Remove; removing a handler that was
                    // never added leaves the list unchanged.
                    Action<Exception> combinedEventHandler = DiskLoader.PublishGroup(Delegate.Remove(newEventHandler, value));
					oldEventHandler = Interlocked.CompareExchange<Action<Exception>>(ref engineError, combinedEventHandler, newEventHandler);
				}
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
			}
		}

		//------------------------------------------------------------------------------------------------------------
		//
		// Event: MultipleScanItemFound
		//
		//------------------------------------------------------------------------------------------------------------
		public event Action<ToolboxTree> QuoteDrive
		{
			add
			{
                Action<ToolboxTree> oldEventHandler = scanItemFound;
                Action<ToolboxTree> newEventHandler;

				do
				{
					newEventHandler = oldEventHandler;
					Action<ToolboxTree> combinedEventHandler = StubResolver.PublishGroup(Delegate.Combine(newEventHandler, value));
                    oldEventHandler = Interlocked.CompareExchange<Action<ToolboxTree>>(ref scanItemFound, combinedEventHandler, newEventHandler);
				}
				while (!ReferenceEquals(oldEventHandler, newEventHandler));
			}
			remove
			{
                Action<ToolboxTree> oldEventHandler = scanItemFound;
                Action<ToolboxTree> newEventHandler;

				do
				{
					newEventHandler = oldEventHandler;
					Action<ToolboxTree> combinedEventHandler = StubResolver.PublishGroup(Delegate.Remove(newEventHandler, value));
                    oldEventHandler = Interlocked.CompareExchange<Action<ToolboxTree>>(ref scanItemFound, combinedEventHandler, newEventHandler);
                }
				while (!ReferenceEquals(oldEventHandler, newEventHandler));
			}
		}

        //------------------------------------------------------------------------------------------------------------
        //
        // Event: DeviceDiscoverEngineStateChanged
        //
        //------------------------------------------------------------------------------------------------------------
        private Action engineStateChanged;
        public event Action NavigateControl
        {
            add
            {
                Action oldEventHandler = engineStateChanged;
                Action newEventHandler;

                do
                {
                    newEventHandler = oldEventHandler;
                    Action combinedEventHandler = PcitureCollection.PublishGroup(Delegate.Combine(newEventHandler, value));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange<Action>(ref engineStateChanged, combinedEventHandler, newEventHandler);
                }
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
            }
            remove
            {
                Action oldEventHandler = engineStateChanged;
                Action newEventHandler;

                do
                {
                    newEventHandler = oldEventHandler;
                    Action combinedEventHandler = PcitureCollection.PublishGroup(Delegate.Remove(newEventHandler, value));
                    oldEventHandler = Interlocked.CompareExchange<Action>(ref engineStateChanged, combinedEventHandler, newEventHandler);
                }
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
            }
        }
        #endregion

        private DiskInfo processStateChanged;
        public bool IsRunning { get => isRunning; private set => isRunning = value; }
        public TemplateDesigner DeviceDiscoveryEngine { get => deviceDiscoveryEngine; private set => deviceDiscoveryEngine = value; }
        public event DiskInfo AllocateFile {
            add
            {
                DiskInfo oldEventHandler = processStateChanged;
                DiskInfo newEventHandler;

                do
                {
                    newEventHandler = oldEventHandler;
                    DiskInfo combinedEventHandler = XmlFileFactory.PublishGroup(Delegate.Combine(newEventHandler, value));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange<DiskInfo>(ref processStateChanged, combinedEventHandler, newEventHandler);
                }
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
            }
            remove
            {
                DiskInfo oldEventHandler = processStateChanged;
                DiskInfo newEventHandler;

                do
                {
                    newEventHandler = oldEventHandler;
                    DiskInfo combinedEventHandler = XmlFileFactory.PublishGroup(Delegate.Remove(newEventHandler, value));
                    oldEventHandler = Interlocked.CompareExchange<DiskInfo>(ref processStateChanged, combinedEventHandler, newEventHandler);
                }
                while (!ReferenceEquals(oldEventHandler, newEventHandler));
            }
        }
        private bool isRunning;
        private Process runningProcess;
        private CancellationTokenSource cancellationTokenSource;
        private TemplateDesigner deviceDiscoveryEngine;

		public MethodScope(Func<ServerFactory> colorInstance, Func<DockingPaneSettings> nextAddress, Func<ControlList> rootNode)
		{
            DeviceDiscoveryEngine = new TemplateDesigner(colorInstance, nextAddress, rootNode);
            // The array always holds exactly these four trees, so CanStart's All check never runs
            // over an empty sequence.
            afw = new ToolboxTree[4] { this.colorInstance, this.nextAddress, this.rootNode, nameAvailable };
            // Hands afw and SubscribeScanner to a helper; SubscribeScanner attaches
            // OnScanItemFound to the QuoteDrive event of whichever scanner it is given.
            Utils.DirectoryManagerSymbolDictionary.QuoteDrive<ToolboxTree>(afw, new Action<ToolboxTree>(this.SubscribeScanner));
        }

        private void SubscribeScanner(ToolboxTree scanner)
        {
            scanner.QuoteDrive += new Action<ToolboxTree>(this.OnScanItemFound);
        }

        private void OnScanItemFound(ToolboxTree item)
        {
            Action<ToolboxTree> handler;
            // Copying the field to a local first means a handler removed on another thread after
            // the null check cannot turn into a null call.
            handler = scanItemFound;
            if (handler == null)
            {
                return;
            }
            handler(item);
        }

        private void OnProcessStateChanged(ControlConverter args)
        {
            DiskInfo handler;
            handler = processStateChanged;
            if (handler == null)
            {
                return;
            }
            handler(args);
        }

        public void Dispose()
		{
			CloseComponent();
		}

        private bool CanStart()
        {
            // Refuses a second start while either mode is active; IsRunning is cleared only by
            // CloseComponent.
            if (IsRunning)
                return false;

            // Every PublishGroup flag false means no scanner is selected, so the error event is
            // raised and nothing starts.
            if (afw.All(scanner => !scanner.PublishGroup))
            {
                engineError?.Invoke(new Exception("at least one scanner should be selected"));
                return false;
            }
            return true;
        }

		public async System.Threading.Tasks.Task UnregisterPlugin(Seldevel.Controller.IPingServer colorInstance, long nextAddress)
		{
			// A fresh id ties the StartLndOnSentinel call, the polling and the StopLndOnSentinel
			// call to this one remote session.
			string sessionId = Guid.NewGuid().ToString();

			if (!CanStart())
				return;

            IsRunning = true;

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            cancellationTokenSource = tokenSource;

			runningProcess = new Process();
            runningProcess.PublishGroup += new DiskInfo(OnProcessStateChanged);

            engineStateChanged?.Invoke();

			IDisposable deviceDataSubscription = System.Reactive.Linq.Observable.FromEvent<AspectService, Seldevel.Controller.ISentinelLndDeviceDataArgs>(
				eventHandler => colorInstance.SentinelLndDeviceDataReceived += eventHandler,
				eventHandler => colorInstance.SentinelLndDeviceDataReceived -= eventHandler
			).Where(x => x.SentinelID == nextAddress).Subscribe(deviceData =>
			{
				// IPAddress.Parse throws FormatException on text that is not an IP address, which
				// would surface inside the subscription callback.
				IPAddress ipAddress = IPAddress.Parse(deviceData.IP);
				PhysicalAddress physicalAddress;
				if (!string.IsNullOrEmpty(deviceData.MacAddress))
				{
					// Each colon-separated part is read as a hex byte, e.g. "00:1A:2B" becomes
					// {0x00, 0x1A, 0x2B}; an empty or null MAC string leaves the address null.
					physicalAddress = new PhysicalAddress(deviceData.MacAddress.Split(':').Select(part => Convert.ToByte(part, 16)).ToArray());
				}
				else
				{
					physicalAddress = null;
				}

				// The null-conditional call skips data that arrives after CloseComponent has
				// cleared runningProcess. The first lambda builds a new DeviceInfo and the second
				// overwrites every field of an existing one and returns true.
				runningProcess?.QuoteDrive(ipAddress,
					() => new DeviceInfo(ipAddress)
					{
						Descriptions = deviceData.Descriptions,
						Hostname = deviceData.Hostname,
						DiscoveryProtocols = deviceData.DiscoveryProtocols,
						MacVendor = deviceData.MacVendorInfo,
						MacAddress = physicalAddress,
						PingLatency = deviceData.ResponseLatency
					},
					existing =>
					{
						existing.Descriptions = deviceData.Descriptions;
						existing.Hostname = deviceData.Hostname;
						existing.DiscoveryProtocols = deviceData.DiscoveryProtocols;
						existing.MacVendor = deviceData.MacVendorInfo;
						existing.MacAddress = physicalAddress;
						existing.PingLatency = deviceData.ResponseLatency;
						return true;
					},
					nextAddress);
			}); // It would be easier with ObserveEvent extension method. But it doesn't follow the proper .Net pattern.


			try
			{
				// The four selection flags go to the remote call in the order ARP, SSDP, subnet
				// scan, mDNS.
				await colorInstance.StartLndOnSentinel(nextAddress, sessionId, nameAvailable.PublishGroup, rootNode.PublishGroup, this.colorInstance.PublishGroup, this.nextAddress.PublishGroup);
			}
			catch
			{
				// The cancellation registration below does not exist yet at this point, so the
				// device-data subscription must be disposed here. CloseComponent then resets the
				// running state before the exception is rethrown.
				deviceDataSubscription?.Dispose();
				CloseComponent();
				throw;
			}

			// Every five seconds the Select projection calls FindXmlFile with the same server,
			// sentinel and session id.
			IDisposable pollingSubscription = System.Reactive.Linq.Observable.Interval(TimeSpan.FromSeconds(5)).Select(__ => FindXmlFile(colorInstance, nextAddress, sessionId).ToObservable()).Subscribe();

			// Cleanup runs when CloseComponent cancels this token. The async lambda has no caller
			// to receive an exception, so failures from StopLndOnSentinel are routed to the error
			// event instead.
			CancellationTokenRegistration ctsRegistration = tokenSource.Token.Register(async () =>
			{
				try
				{
					deviceDataSubscription?.Dispose();
					pollingSubscription?.Dispose();
					await colorInstance.StopLndOnSentinel(nextAddress, sessionId);
				}
				catch (Exception exception)
				{
					engineError?.Invoke(exception);
				}
			});
		}

		public void FindAssistant()
		{
			if (!CanStart())
				return;

			IsRunning = true;

			// Unlike UnregisterPlugin, this path needs no remote session; the token is passed
			// straight to every started scanner.
			cancellationTokenSource = new CancellationTokenSource();

			runningProcess = new Process();
			runningProcess.PublishGroup += new DiskInfo(OnProcessStateChanged);

			StartScanners(runningProcess, cancellationTokenSource.Token);
			// Raised after the scanners are started, so handlers of the state event already see
			// IsRunning true.
			engineStateChanged?.Invoke();
		}

        //
        // Summary:
        //     Cancellation request for Process and stopping all discovery protocol probe.
        public void CloseComponent()
        {
            // Makes repeated calls, including the call from Dispose, do nothing once stopped.
            if (!IsRunning)
                return;
            IsRunning = false;

            try
            {
                // Cancelling fires the cleanup registered in UnregisterPlugin and stops the
                // scanners started by StartScanners. Any exception from Cancel is swallowed so the
                // rest of the teardown still runs.
                cancellationTokenSource.Cancel();
            }
            catch { }
            cancellationTokenSource = null;

            // A new delegate for the same target and method compares equal, so this removes the
            // handler added at start.
            runningProcess.PublishGroup -= new DiskInfo(OnProcessStateChanged);
            runningProcess.NavigateControl();
            runningProcess = null;
            // IsRunning is already false and runningProcess already null when listeners are told
            // the state changed.
            engineStateChanged?.Invoke();
        }

        public IEnumerable<string> ClearMenuItem()
        {
            // Reads the field once so a concurrent CloseComponent cannot null it between the check
            // and the call; returns null, not an empty sequence, when nothing is running.
            Process currentProcess = runningProcess;
            if (currentProcess == null)
            {
                return null;
            }
            return currentProcess.AllocateFile();
        }

        private void OnScanError(Exception error)
        {
            Exception exception = error;
            // Cancellation, disposal and socket exceptions are dropped; all other errors reach the
            // error event.
            if (exception != null && (exception is System.OperationCanceledException || exception is System.ObjectDisposedException || exception is SocketException))
                return;
            engineError?.Invoke(error);
        }

        private void StartScanners(Process process, System.Threading.CancellationToken cancellationToken)
        {
            // FindXmlFile is started on every run whatever the selection. Each of the four
            // protocol scanners below starts only if its flag is set, and all of them report
            // failures through OnScanError.
            Utils.XmlFileOptionsSymbolDictionary.NavigateControl(DeviceDiscoveryEngine.FindXmlFile(process, cancellationToken), new Action<Exception>(OnScanError));
            if (this.colorInstance.PublishGroup)
            {
                Utils.XmlFileOptionsSymbolDictionary.NavigateControl(DeviceDiscoveryEngine.QuoteBookmark(process, cancellationToken), new Action<Exception>(OnScanError));
            }
            if (this.nextAddress.PublishGroup)
            {
                Utils.XmlFileOptionsSymbolDictionary.NavigateControl(DeviceDiscoveryEngine.UncheckPane(process, cancellationToken), new Action<Exception>(OnScanError));
            }
            if (rootNode.PublishGroup)
            {
                Utils.XmlFileOptionsSymbolDictionary.NavigateControl(DeviceDiscoveryEngine.DisableDatabase(process, cancellationToken), new Action<Exception>(OnScanError));
            }
            if (nameAvailable.PublishGroup)
            {
                Utils.XmlFileOptionsSymbolDictionary.NavigateControl(DeviceDiscoveryEngine.AllocateFile(process, cancellationToken), new Action<Exception>(OnScanError));
            }
        }
    }
}
