/*
 * Sends IPv4 and IPv6 ICMP echo requests through the asynchronous iphlpapi calls and reports each
 * packet's outcome through OnPacketResponse. Start opens both handles and starts a long-running
 * task that waits alertably on _wakeupSignal, which SendPackets sets after filling _packetQueue.
 * SendPacket records each request in _pendingPackets under a counter value that the native call
 * hands back to OnReplyReceived. That callback runs as an APC on the same waiting thread, frees
 * the buffers, records latency or timeout and passes the event to ActionQueue's task. Stop cancels
 * everything and closes the handles on a background thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using Microsoft.Win32.SafeHandles;
using Seldevel.PacketGenerator;
using ThreadState = System.Threading.ThreadState;

namespace IxdaRex
{
	public class PluginTable : IPacketGenerator
	{
		public decimal PacketsSent { get; set; }
		/// <summary>
		/// Must be assigned before Start, because RunSendLoop calls it without a null check before
		/// entering ProcessQueue.
		/// </summary>
		public Action ThreadPrioritySetter { get; set; }
		/// <summary>
		/// Receives send errors and unexpected reply statuses paired with the packet's CollectorID,
		/// and ActionQueue failures paired with ControlOptions.colorInstance.
		/// </summary>
		public event ContextEventArgs ContextException;

		/// <summary>
		/// Raised on the send thread for packets that fail before or during the native call, and
		/// from ActionQueue's task for packets that got a reply or a timeout.
		/// </summary>
		public event EventHandler<PacketInformation> OnPacketResponse;

		public const string colorInstance = "WindowsIcmpDll";

		/// <summary>
		/// The two sizes below are added to every reply buffer on top of the reply struct and
		/// payload.
		/// </summary>
		private const int IcmpErrorDataSize = 8;
		private const int IoStatusBlockSize = 12;
		private const int ErrorIoPending = 997;

		private CancellationToken _cancellationToken;
		/// <summary>
		/// Last context value handed to the native send; it wraps from uint.MaxValue back to 0, so
		/// the first packet gets 1.
		/// </summary>
		private uint _queueCounter;
		/// <summary>
		/// Nesting depth of OnReplyReceived; only the outermost call (depth 1) flushes
		/// _completedActions.
		/// </summary>
		private int _callbackDepth;
		private bool _isStarted;
		private AutoResetEvent _wakeupSignal;
		private IntPtr _icmpHandle;
		private IntPtr _icmp6Handle;
		private int _icmpReplySize;
		private int _icmp6ReplySize;
		private bool _callbacksDeferred;
		private IPAddr _anyIPv4Address;
		private SockAddrIn6 _anyIPv6Address;
		private ToolbarConverter _networkInterfaces;
		/// <summary>
		/// Kept in a field so the delegate passed to native code stays reachable while replies are
		/// outstanding.
		/// </summary>
		private ConditionLayout _replyCallback;

		[DllImport("kernel32.dll", EntryPoint = "GetLastError")]

		public static extern uint AttachReference();

		/// <summary>
		/// Alertable wait: while blocked here, queued APCs such as OnReplyReceived can run on the
		/// waiting thread.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "WaitForSingleObjectEx")]

		public static extern PaneFactory SplitPage(SafeWaitHandle handle, uint milliseconds, bool alertable);

		[DllImport("iphlpapi.dll", EntryPoint = "IcmpCreateFile", SetLastError = true)]
		static extern IntPtr IcmpCreateFile();

		[DllImport("iphlpapi.dll", EntryPoint = "Icmp6CreateFile", SetLastError = true)]
		static extern IntPtr Icmp6CreateFile();

		[DllImport("iphlpapi.dll", EntryPoint = "IcmpCloseHandle", SetLastError = true)]
		static extern bool IcmpCloseHandle(IntPtr icmpHandle);

		[DllImport("iphlpapi.dll", EntryPoint = "IcmpSendEcho2Ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern int IcmpSendEcho2Ex(IntPtr icmpHandle, IntPtr eventHandle, ConditionLayout apcRoutine, uint apcContext,
			IPAddr sourceAddress, IPAddr destinationAddress, IntPtr requestData, short requestSize,
			ref IpOptionInformation requestOptions,
			IntPtr replyBuffer, int replySize, int timeout);

		[DllImport("iphlpapi.dll", EntryPoint = "Icmp6SendEcho2", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern int Icmp6SendEcho2(IntPtr icmpHandle, IntPtr eventHandle, ConditionLayout apcRoutine, uint apcContext,
			ref SockAddrIn6 sourceAddress,
			ref SockAddrIn6 destinationAddress, IntPtr requestData, short requestSize, ref IpOptionInformation requestOptions,
			IntPtr replyBuffer, int replySize,
			int timeout);

		/// <summary>
		/// Concurrent because SendPackets may run on any thread while ProcessQueue drains it.
		/// </summary>
		private ConcurrentQueue<PacketInformation> _packetQueue = new ConcurrentQueue<PacketInformation>();
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Keyed by the apcContext value passed to the native send, so OnReplyReceived can find the
		/// buffers to free.
		/// </summary>
		private Dictionary<uint, PendingPacket> _pendingPackets = new Dictionary<uint, PendingPacket>();
		private ActionQueue _responseQueue = new ActionQueue();
		/// <summary>
		/// Holds response invocations until the outermost OnReplyReceived hands them to
		/// _responseQueue.
		/// </summary>
		private List<Action> _completedActions = new List<Action>();

		/// <summary>
		/// Lower thresholds than ProcessQueue's own cap of 8000 pending, letting callers back off
		/// early.
		/// </summary>
		public bool IsOverScheduled
			=> _packetQueue.Count > 10 || _pendingPackets.Count > 500;

		public void Start()
		{
			_isStarted = true;
			// After Stop the token is cancelled and the old ActionQueue is disposed, so a restart
			// needs fresh ones.
			if (_cancellationTokenSource.IsCancellationRequested)
			{
				_cancellationTokenSource = new CancellationTokenSource();
				_responseQueue = new ActionQueue();
			}
			_networkInterfaces = new ToolbarConverter();
			_anyIPv4Address = new IPAddr(IPAddress.Any);
			_anyIPv6Address = new SockAddrIn6(IPAddress.IPv6Any);
			// Reply buffer sizes in SendPacket start from these marshaled struct sizes.
			_icmpReplySize = Marshal.SizeOf(typeof(IcmpEchoReply));
			_icmp6ReplySize = Marshal.SizeOf(typeof(Icmpv6EchoReply));
			_icmpHandle = IcmpCreateFile();
			_icmp6Handle = Icmp6CreateFile();
			_wakeupSignal = new AutoResetEvent(false);
			_replyCallback = OnReplyReceived;
			_responseQueue.ExceptionOccurred += OnResponseQueueException;
			_cancellationToken = _cancellationTokenSource.Token;
			// LongRunning gives the loop a dedicated thread, the thread that the native APC
			// callbacks are queued to.
			Task processingTask = Task.Factory.StartNew(RunSendLoop, TaskCreationOptions.LongRunning);
		}

		public void EnsureStarted()
		{
			if (!_isStarted)
			{
				Start();
			}
		}

		public void Stop()
		{
			if (!_isStarted) //already stopped
			{
				return;
			}

			_isStarted = false;

			// The signal is set before Cancel. The loop also wakes every 100 ms, so it sees
			// cancellation within one wait.
			_responseQueue.Dispose();
			AutoResetEvent wakeupSignal = _wakeupSignal;
			bool isNotSignaled = wakeupSignal.Set();
			_cancellationTokenSource.Cancel();
			_networkInterfaces.Dispose();
			// Handles are closed on a background thread, so Stop returns without waiting for
			// IcmpCloseHandle.
			new Thread(CloseIcmpHandles)
			{
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// Requires Start to have run first, since _wakeupSignal is created there.
		/// </summary>
		public void SendPackets(params PacketInformation[] packets)
		{
			foreach (var packet in packets)
			{
				_packetQueue.Enqueue(packet);
			}

			// Several Sets before one wait collapse into a single wake on the AutoResetEvent;
			// nothing is lost because the loop drains the whole queue per wake.
			AutoResetEvent wakeupSignal = _wakeupSignal;
			bool isNotSignaled = wakeupSignal.Set();
		}

		/// <summary>
		/// SendPacket and OnReplyReceived both run on this one thread, because the callbacks only
		/// execute during the alertable wait.
		/// </summary>
		private void ProcessQueue()
		{
			Thread.CurrentThread.Name = nameof(ProcessQueue);
			while (!_cancellationToken.IsCancellationRequested)
			{
				switch (SplitPage(_wakeupSignal.SafeWaitHandle, 100, true))
				{
					case PaneFactory.rootNode:
						bool flag = false;
						PacketInformation packetInfo;
						// The cap is checked before TryDequeue, so no packet is taken once 8000
						// are pending. With 7999 pending, one more is sent and the loop stops,
						// leaving the rest queued.
						while ((flag = _pendingPackets.Count < 8000) && _packetQueue.TryDequeue(out packetInfo))
						{
							SendPacket(packetInfo);
						}

						//Force ICMP send rate to be lower
						if (!flag)
						{
							Console.WriteLine(string.Format(Strings.VectorConverter_Average_icmpCollectionCountNotZero, _pendingPackets.Count, _packetQueue.Count));
						}

						break;
					// Reached on timeout or after an APC has run. It sends at most one queued
					// packet, and only when nothing is pending, so capped work still moves every
					// 100 ms without a new SendPackets.
					default:
						if (_pendingPackets.Count == 0) //No outstanding ICMP requests, but we do have queued ones.
						{
							PacketInformation packet;
							if (_packetQueue.Count > 0 && _packetQueue.TryDequeue(out packet))
							{
								SendPacket(packet);
							}
						}

						break;
				}
			}
		}

		private void SendPacket(PacketInformation packet)
		{
			int size = 0;

			try
			{
				IpOptionInformation options = new IpOptionInformation
				{
					Ttl = (byte) packet.Hop,
					Tos = packet.ToS
				};
				// Example: a counter of 5 yields 6; uint.MaxValue yields 0. The field and the
				// local get the same value.
				uint queueID = _queueCounter = _queueCounter != uint.MaxValue ? _queueCounter + 1 : 0;
				int result;
				GCHandle pinnedArray;
				IntPtr outBuffer;
				uint myQueueCounter = queueID;

				if (packet.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
				{
					// The requested payload length is PacketSize minus 28 here and minus 48 for
					// IPv6. For example, PacketSize 64 asks for 36 bytes.
					byte[] data = IconTable.QuoteDrive(packet.PacketSize - 28, packet.Cargo);
					// Pinned so the address stays valid while the send is in flight; it is freed
					// on each failure path below or in OnReplyReceived.
					pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
					size = _icmpReplySize + data.Length + IcmpErrorDataSize + IoStatusBlockSize; //packet size+ sizeof(IO_STATUS_BLOCK)
					outBuffer = Marshal.AllocHGlobal(size); //Leaked until response arrives    
					// Despite its name, this is the destination passed to IcmpSendEcho2Ex.
					IPAddr sourceAddress = new IPAddr(packet.TargetAddress);
					if (!packet.AllowFragmentation)
					{
						options.Flags = 2;
					}

					IPAddr actualSourceAddress = _anyIPv4Address;
					// A null or empty interface, or DoNotBindToInterface, keeps the any-address
					// source.
					if (!string.IsNullOrEmpty(packet.NetworkInterface))
					{
						if (!string.Equals(packet.NetworkInterface, Strings.DoNotBindToInterface))
						{
							NetworkInterfaceData nic = _networkInterfaces.FindXmlFile(packet.NetworkInterface);
							// Failures found here free both buffers and report through
							// OnPacketResponse at once, without reaching the native call.
							if (nic == null)
							{
								pinnedArray.Free();
								Marshal.FreeHGlobal(outBuffer);
								packet.SetDidTimeout(Strings.UnknownNetworkInterface);
								this.OnPacketResponse?.Invoke(this, packet);
								return;
							}

							if (!nic.SupportsIPv4)
							{
								pinnedArray.Free();
								Marshal.FreeHGlobal(outBuffer);
								packet.SetDidTimeout(Strings.NetworkInterfaceDoesNotSupport_IPv6);
								this.OnPacketResponse?.Invoke(this, packet);
								return;
							}

							actualSourceAddress = new IPAddr(nic.FirstIPv4Address);
						}
					}

					// myQueueCounter comes back as apcContext in OnReplyReceived; a
					// fractional-millisecond timeout is truncated by the int cast.
					result = IcmpSendEcho2Ex(_icmpHandle, IntPtr.Zero, _replyCallback, myQueueCounter, actualSourceAddress, sourceAddress,
						pinnedArray.AddrOfPinnedObject(), (short) data.Length, ref options, outBuffer, size,
						(int) packet.Timeout.TotalMilliseconds);
				}
				else if (packet.TargetAddress.AddressFamily == AddressFamily.InterNetworkV6)
				{
					byte[] data = IconTable.QuoteDrive(packet.PacketSize - 48, packet.Cargo);
					pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
					size = _icmp6ReplySize + data.Length + IcmpErrorDataSize + IoStatusBlockSize;
					outBuffer = Marshal.AllocHGlobal(size);
					SockAddrIn6 sourceAddress = new SockAddrIn6(packet.TargetAddress);
					SockAddrIn6 actualSourceAddress = _anyIPv6Address;
					if (!string.IsNullOrEmpty(packet.NetworkInterface))
					{
						if (!string.Equals(packet.NetworkInterface, Strings.DoNotBindToInterface))
						{
							NetworkInterfaceData nic = _networkInterfaces.FindXmlFile(packet.NetworkInterface);
							if (nic == null)
							{
								pinnedArray.Free();
								Marshal.FreeHGlobal(outBuffer);
								packet.SetDidTimeout(Strings.UnknownNetworkInterface);
								this.OnPacketResponse?.Invoke(this, packet);
								return;
							}

							if (!nic.SupportsIPv6)
							{
								pinnedArray.Free();
								Marshal.FreeHGlobal(outBuffer);
								packet.SetDidTimeout(Strings.NetworkInterfaceDoesNotSupport_IPv4);
								this.OnPacketResponse?.Invoke(this, packet);
								return;
							}

							actualSourceAddress = new SockAddrIn6(nic.FirstIPv6Address);
						}
					}

					result = Icmp6SendEcho2(_icmp6Handle, IntPtr.Zero, _replyCallback, myQueueCounter, ref actualSourceAddress,
						ref sourceAddress, pinnedArray.AddrOfPinnedObject(), (short) data.Length, ref options, outBuffer,
						size, (int) packet.Timeout.TotalMilliseconds);
				}
				else
				{
					// No buffers were allocated on this path; the catch below reports it through
					// ContextException.
					throw new Exception(Strings.UnsupportedAddressFamily);
				}

				packet.SetSentNow();
				// Readable here because the import declares SetLastError = true.
				int err = Marshal.GetLastWin32Error();

				//  actual return value is ERROR_IO_PENDING (997), but...
				// "The error code returned by GetLastError is misleading; the client application should ignore it."
				// https://msdn.microsoft.com/en-us/library/windows/desktop/aa814310(v=vs.85).aspx
				if (result == 0 && err == ErrorIoPending)
				{
					//Order is of paramount importance here, otherwise SentPacket() can be executed before Send() returns
					PendingPacket packetReplyInformation = new PendingPacket
					{
						Packet = packet,
						ReplyBuffer = outBuffer,
						PinnedData = pinnedArray
					};

					// This entry is what OnReplyReceived looks up by apcContext to reach the
					// packet and its buffers.
					_pendingPackets.Add(queueID, packetReplyInformation);
				}
				else
				{
					// Synchronous failure: no callback will come, so the buffers are freed here
					// and the Win32 message is put on the packet.
					pinnedArray.Free();
					Marshal.FreeHGlobal(outBuffer);
					Win32Exception winErr = new Win32Exception(err);
					packet.SetDidTimeout(string.Format(Strings.IcmpSendEcho2_FailedToSend, err, winErr.Message));
					this.OnPacketResponse?.Invoke(this, packet);
				}
			}
			catch (Exception ex)
			{
				// size is 0 if the failure happened before a reply buffer was sized.
				ContextException(
					new Exception(
						string.Format(Strings
							.PluginTable_SendPacketOverICMP_Error_sending_ICMP_packet_to_0_lastErrorCode_sizeOfStruct_1,
							size), ex), packet.CollectorID);
			}
		}

		/// <summary>
		/// Native callback signature: the context value given to the send, the I/O status block and
		/// a reserved value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ConditionLayout(UInt32 apcContext, IntPtr ioStatusBlock, UInt32 reserved);

		private void OnReplyReceived(uint apcContext, IntPtr ioStatusBlock, uint reserved)
		{
			// Taken first, so the bookkeeping below is not counted in the latency.
			long replyArrivedOn = QueueProvider.GetAbsoluteTime();
			PendingPacket packetInfo = this._pendingPackets[apcContext];
			bool itemFound = this._pendingPackets.Remove(apcContext);

			IIcmpReply item;
			if (packetInfo.Packet.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
			{
				// PtrToStructure copies the reply out, which is why the buffer can be freed right
				// after.
				item = (IcmpEchoReply) Marshal.PtrToStructure(packetInfo.ReplyBuffer, typeof(IcmpEchoReply));
			}
			else //InterNetworkV6
			{
				item = (Icmpv6EchoReply) Marshal.PtrToStructure(packetInfo.ReplyBuffer, typeof(Icmpv6EchoReply));
			}

			Marshal.FreeHGlobal(packetInfo.ReplyBuffer);
			packetInfo.PinnedData.Free();

			// Timeouts and unreachable or general failures mark the packet timed out without
			// raising ContextException.
			if (item.Status == IP_STATUS.IP_REQ_TIMED_OUT
				|| item.Status == IP_STATUS.IP_DEST_HOST_UNREACHABLE
				|| item.Status == IP_STATUS.IP_DEST_NET_UNREACHABLE
				|| item.Status == IP_STATUS.IP_GENERAL_FAILURE
			)
			{
				packetInfo.Packet.SetDidTimeout();
			}
			else if (item.Status == IP_STATUS.IP_SUCCESS
					 || item.Status == IP_STATUS.IP_TTL_EXPIRED_TRANSIT
			)
			{
				// Elapsed time is divided by 10000 and compared with the native round trip.
				// Example: 153000 gives 15.3; with RoundTripTime 12, 15.3 is not below 14, so 12
				// is used. With RoundTripTime 0, 15.3 is used.
				float latency = ((replyArrivedOn - packetInfo.Packet.TimeSent) / 10000f);
				float roundTripTime = item.RoundTripTime;

				if (latency < roundTripTime + 2 || roundTripTime == 0)
				{
					packetInfo.Packet.SetLatency(latency);
				}
				else
				{
					packetInfo.Packet.SetLatency(roundTripTime);
				}

				packetInfo.Packet.SetReplyAddress(new IPAddress(item.AddressBytes));
			}
			else
			{
				// Any other status is treated as a timeout and also reported as an exception.
				packetInfo.Packet.SetDidTimeout();
				ContextException(new Exception(string.Format(Strings.Icmp_UnexpectedReplyStatus_0, item.Status)),
					packetInfo.Packet.CollectorID);
			}

			// The event is raised later by _responseQueue's task, not on this APC thread.
			_completedActions.Add(() => OnPacketResponse?.Invoke(this, packetInfo.Packet));
			_callbackDepth++;

			//This is necessary because Icmp.SentPacket can lead to a non-nested call of OnReplyReceived - we want to process these completed packets in the right order.
			try
			{
				// Only the outermost call moves buffered actions into the queue, so actions added
				// by nested calls are enqueued in arrival order.
				if (_callbackDepth == 1)
				{
					_responseQueue.EnqueueRange(_completedActions);
					_completedActions.Clear();
					if (_callbacksDeferred)
					{
						_callbacksDeferred = false;
						//Drain cycle.
					}
				}
				else
				{
					_callbacksDeferred = true;
				}
			}
			finally
			{
				// Restored in finally, so an exception from EnqueueRange cannot leave the depth
				// raised.
				_callbackDepth--;
			}
		}

		private void OnResponseQueueException(Exception exception)
		{
			ContextException?.Invoke(exception, ControlOptions.colorInstance);
		}

		private void RunSendLoop()
		{
			// Runs on the long-running task's thread before the loop, so the setter affects the
			// thread that sends and receives callbacks.
			ThreadPrioritySetter();
			ProcessQueue();
		}

		private void CloseIcmpHandles()
		{
			IcmpCloseHandle(_icmpHandle);
			IcmpCloseHandle(_icmp6Handle);
		}

		#region "Queue for handling calls to Icmp.SentPacket"

		/// <summary>
		/// Runs response actions on its own long-running task. _activeQueue is a lock word: it
		/// points to _pendingQueue when free and to _lockedQueue while one side owns the queue, and
		/// CompareExchange claims or releases it.
		/// </summary>
		private class ActionQueue : IDisposable
		{
			public event Action<Exception> ExceptionOccurred;

			private Queue<Action> _activeQueue;
			private Queue<Action> _pendingQueue = new Queue<Action>();
			private Queue<Action> _lockedQueue = new Queue<Action>();

			private ManualResetEventSlim _signal = new ManualResetEventSlim();
			private CancellationTokenSource _cancellation = new CancellationTokenSource();
			private bool _disposed;

			public ActionQueue()
			{
				_activeQueue = _pendingQueue;
				Task processingTask = Task.Factory.StartNew(ProcessActions, TaskCreationOptions.LongRunning);
			}

			private void ProcessActions()
			{
				while (!_cancellation.IsCancellationRequested)
				{
					// Items added between Wait returning and Reset are already queued and get
					// drained in this batch.
					_signal.Wait();
					_signal.Reset();
					Queue<Action> toProcess = Interlocked.CompareExchange(
						ref _activeQueue, _lockedQueue, _pendingQueue); //get the current actionqueue, and swap in an empty one

					// If EnqueueRange holds the lock, this round is skipped; its closing
					// _signal.Set wakes the loop again.
					if (toProcess != _lockedQueue) //one in flight at a time please
					{
						try
						{
							// The same _pendingQueue object is drained in place while the lock is
							// held, so EnqueueRange spins until the whole batch finishes.
							while (toProcess.Count > 0)
							{
								Action action = toProcess.Dequeue();
								try
								{
									action();
								}
								catch (Exception ex)
								{
									// Each action's exception is caught on its own, so one failing
									// handler does not stop the rest of the batch.
									this.ExceptionOccurred?.Invoke(ex);
								}
							}
						}
						finally
						{
							// Getting _pendingQueue back means the lock word was not _lockedQueue
							// at release, which is reported as an exception.
							toProcess = Interlocked.CompareExchange(ref _activeQueue,
								_pendingQueue, _lockedQueue); // swap back to unblock access

							if (toProcess == _pendingQueue)
							{
								//only if its the queue we tried to process.
								this.ExceptionOccurred?.Invoke(new Exception(Strings.AddinContextQueue_Multipleconsumershavelockedqueue));
							}
						}
					}
				}
			}

			public void EnqueueRange(IEnumerable<Action> actions)
			{
				Queue<Action> queue;
				do
				{
					// Spins until the lock word moves from _pendingQueue to _lockedQueue; a
					// returned _lockedQueue means the processing loop or another caller holds it.
					queue = Interlocked.CompareExchange(ref _activeQueue, _lockedQueue, _pendingQueue);
				} while (queue == _lockedQueue);

				try
				{
					foreach (Action item in actions)
					{
						queue.Enqueue(item);
					}
				}
				finally
				{
					queue = Interlocked.CompareExchange(ref _activeQueue, _pendingQueue, _lockedQueue);
					if (queue == _pendingQueue)
					{
						//only if its the queue we tried to process.
						this.ExceptionOccurred?.Invoke(
							new Exception(Strings
								.AddinContextQueue_Multipleconsumers_swapedqueuesonadd));
					}
				}

				// Set after releasing the lock, so the woken loop can claim the queue.
				_signal.Set();
			}

			public void Dispose()
			{
				if (!_disposed)
				{
					_disposed = true;
					// Set after Cancel wakes the loop. It still drains one batch before seeing
					// cancellation at the loop top.
					_cancellation.Cancel();
					_signal.Set();
					GC.SuppressFinalize(this);
				}
			}

			~ActionQueue()
			{
				Dispose(); //This serves as a guard if caller(s) lose track of this.
			}
		}

		#endregion

		/// <summary>
		/// Owns the unmanaged reply buffer and the payload pin from a successful send until
		/// OnReplyReceived frees both.
		/// </summary>
		private class PendingPacket
		{
			public PacketInformation Packet;
			public IntPtr ReplyBuffer;
			public GCHandle PinnedData;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct IPAddr
		{
			/// <summary>
			/// Marshaled as 4 inline bytes; used only on the IPv4 path.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Address;

			public IPAddr(IPAddress address)
			{
				this.Address = address.GetAddressBytes();
			}
		}

		/// <summary>
		/// Field order follows sockaddr_in6: family, port, flow info, a 16-byte address and a scope
		/// id. Port and flow info stay 0.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SockAddrIn6
		{
			private short Family;
			private ushort Port;
			private uint FlowInfo;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			private byte[] Address;

			private uint ScopeId;

			public SockAddrIn6(IPAddress address)
			{
				this.Family = (short) AddressFamily.InterNetworkV6;
				Port = 0;
				FlowInfo = 0;
				Address = address.GetAddressBytes();
				ScopeId = Convert.ToUInt32(address.ScopeId);
			}
		}

		#region "ICMP Data"

		private enum IP_STATUS : int
		{
			IP_SUCCESS = 0,
			IP_BUFF_TOO_SMALL = 11001,
			IP_DEST_NET_UNREACHABLE = 11002,
			IP_DEST_HOST_UNREACHABLE = 11003,
			IP_DEST_PROT_UNREACHABLE = 11004,
			IP_DEST_PORT_UNREACHABLE = 11005,
			IP_NO_RESOURCES = 11006,
			IP_BAD_OPTION = 11007,
			IP_HW_ERROR = 11008,
			IP_PACKET_TOO_BIG = 11009,
			IP_REQ_TIMED_OUT = 11010,
			IP_BAD_REQ = 11011,
			IP_BAD_ROUTE = 11012,
			IP_TTL_EXPIRED_TRANSIT = 11013,
			IP_TTL_EXPIRED_REASSEM = 11014,
			IP_PARAM_PROBLEM = 11015,
			IP_SOURCE_QUENCH = 11016,
			IP_OPTION_TOO_BIG = 11017,
			IP_BAD_DESTINATION = 11018,
			IP_DEST_UNREACHABLE = 11040,
			IP_TIME_EXCEEDED = 11041,
			IP_BAD_HEADER = 11042,
			IP_UNRECOGNIZED_NEXT_HEADER = 11043,
			IP_ICMP_ERROR = 11044,
			IP_DEST_SCOPE_MISMATCH = 11045,
			IP_GENERAL_FAILURE = 11050
		}


		/// <summary>
		/// Return codes of WaitForSingleObjectEx; ProcessQueue handles rootNode (0) on its own and
		/// sends every other code to its default branch.
		/// </summary>
		public enum PaneFactory : uint
		{
			colorInstance = 0x00000080,
			nextAddress = 0x000000C0,
			rootNode = 0x00000000,
			nameAvailable = 0x00000102,
			queryHandle = 0xFFFFFFFF,
		}

		/// <summary>
		/// OptionsSize is left 0 and OptionsData null, so only TTL, ToS and Flags are passed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct IpOptionInformation
		{
			public byte Ttl;
			public byte Tos;
			public byte Flags;
			public byte OptionsSize;
			public IntPtr OptionsData;
		}

		/// <summary>
		/// Lets OnReplyReceived read the status, round trip and address from both reply layouts
		/// through one type.
		/// </summary>
		private interface IIcmpReply
		{
			byte[] AddressBytes { get; }
			Int32 RoundTripTime { get; }
			IP_STATUS Status { get; }
		}

		private struct IcmpEchoReply : IIcmpReply
		{
			public byte[] AddressBytes => Address.Address;

			public IPAddr Address;
			public IP_STATUS ReplyStatus;
			public int Rtt;
			public short DataSize;
			public short Reserved;
			public IntPtr DataPointer;
			public IpOptionInformation Options;

			/// <summary>
			/// The 250 inline characters count in Marshal.SizeOf, so _icmpReplySize and every IPv4
			/// reply buffer include that space.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 250)]
			public string Data;

			public int RoundTripTime => Rtt;
			public IP_STATUS Status => ReplyStatus;
		}

		/// <summary>
		/// The properties between the fields take no storage, so the marshaled order is
		/// PortAndFlowInfo, Address, ScopeId, ReplyStatus and Rtt.
		/// </summary>
		private struct Icmpv6EchoReply : IIcmpReply
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] PortAndFlowInfo;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Address;

			public int RoundTripTime => Rtt;
			public IP_STATUS Status => ReplyStatus;

			public UInt32 ScopeId;
			public IP_STATUS ReplyStatus;
			public Int32 Rtt;
			public byte[] AddressBytes => Address;
		}

		#endregion
	}
}
