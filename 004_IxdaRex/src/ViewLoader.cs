/*
 * Sends TCP SYN probes with a caller-chosen TTL or hop limit through pcap live devices and matches
 * the captured replies back to each request. SendPackets queues requests. A long-running sender
 * thread opens or reuses a capture device for the interface, resolves the gateway MAC, reserves a
 * local port by binding an OS socket, builds Ethernet/IP/TCP headers, records the request in
 * pendingPackets under that port and transmits. Capture callbacks match traffic by port: the
 * echoed outgoing SYN starts the timeout clock, and an ICMP Time Exceeded or a SYN-ACK (answered
 * with RST) completes the request, while a second thread expires stale entries. Start (or
 * EnsureStarted) must run first, with ThreadPrioritySetter already assigned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MiscUtil.Conversion;
using PacketDotNet;
using PacketDotNet.Utils;
using SharpPcap;
using SharpPcap.LibPcap;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public partial class ViewLoader : IPacketGenerator
	{
		private partial class IconList
		{
			/// <summary>
			/// Per-interface state cached in the interfaces dictionary under the interface Id,
			/// built once by GetInterfaceCapture and torn down on any address change.
			/// </summary>
			private NetworkInterface networkInterface;

			/// <summary>
			/// The opened, capturing pcap device; OnPacketArrival is attached to it, so it both
			/// sends probes and delivers replies.
			/// </summary>
			private LibPcapLiveDevice packetCommunicator;

			private PhysicalAddress sourceMacAddress;

			private IPAddress sourceIPAddressIPv4;

			private IPAddress sourceIPAddressIPv6;

			/// <summary>
			/// Next-hop MACs used as Ethernet destinations; the IPv6 one may hold the IPv4
			/// gateway's MAC when IPv6 neighbor resolution gives nothing.
			/// </summary>
			private PhysicalAddress gatewayMacAddressIPv4;

			private PhysicalAddress gatewayMacAddressIPv6;

			public NetworkInterface NetworkInterface
			{
				get
				{
					return networkInterface;
				}
				set
				{
					networkInterface = value;
				}
			}

			public LibPcapLiveDevice PacketCommunicator
			{
				get
				{
					return packetCommunicator;
				}
				set
				{
					packetCommunicator = value;
				}
			}

			public PhysicalAddress SourceMacAddress
			{
				get
				{
					return sourceMacAddress;
				}
				set
				{
					sourceMacAddress = value;
				}
			}

			public IPAddress SourceIPAddressIPv4
			{
				get
				{
					return sourceIPAddressIPv4;
				}
				set
				{
					sourceIPAddressIPv4 = value;
				}
			}

			public IPAddress SourceIPAddressIPv6
			{
				get
				{
					return sourceIPAddressIPv6;
				}
				set
				{
					sourceIPAddressIPv6 = value;
				}
			}

			public PhysicalAddress GatewayMacAddressIPv4
			{
				get
				{
					return gatewayMacAddressIPv4;
				}
				set
				{
					gatewayMacAddressIPv4 = value;
				}
			}

			public PhysicalAddress GatewayMacAddressIPv6
			{
				get
				{
					return gatewayMacAddressIPv6;
				}
				set
				{
					gatewayMacAddressIPv6 = value;
				}
			}
		}

		/// <summary>
		/// Raised by GetInterfaceCapture/FindCaptureDevice; the failure type tells whether no pcap
		/// device matched the interface or no IP family could send.
		/// </summary>
		private class NetworkInterfaceDiscoveryException : Exception
		{
			public enum DiscoveryFailureType
			{
				LivePacketDeviceMatch,
				NoUsableIPStack
			}

			public DiscoveryFailureType DiscoveryFailure { get; }

			public NetworkInterfaceDiscoveryException(string msg, DiscoveryFailureType failureType)
				: base(msg)
			{
				DiscoveryFailure = failureType;
			}
		}

		/// <summary>
		/// Laid out to be passed by ref to ResolveIpNetEntry2; the 28-byte address field receives a
		/// marshalled IPv4 or IPv6 socket address, and on success physicalAddress holds the
		/// neighbor's MAC in its leading bytes.
		/// </summary>
		private struct NeighborRow
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
			public byte[] address;

			public uint interfaceIndex;

			public ulong interfaceLuid;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] physicalAddress;

			public uint physicalAddressLength;

			public NeighborState state;

			public byte flags;

			public uint reachabilityTime;
		}

		/// <summary>
		/// Win32 error codes that ResolveIpNetEntry2 can return; ResolveGatewayMacAddress tests the
		/// raw values 67 and 87 rather than these names.
		/// </summary>
		private enum ResolveError
		{
			BadNetName = 67,
			InvalidParameter = 87,
			NotFound = 1168
		}

		private enum NeighborState
		{
			Unreachable,
			Incomplete,
			Probe,
			Delay,
			Stale,
			Reachable,
			Permanent,
			Maximum
		}

		public const string colorInstance = "WindowsPCapTcp";

		/// <summary>
		/// OS sockets kept bound for each probe's local port so the operating system does not hand
		/// that port to another socket while the probe is outstanding; keyed by port and closed by
		/// ReleasePort.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<ushort, System.Net.Sockets.Socket> boundSockets = new System.Collections.Concurrent.ConcurrentDictionary<ushort, System.Net.Sockets.Socket>();

		/// <summary>
		/// Outstanding probes keyed by their TCP source port, which is also the key recovered from
		/// ICMP quotes and SYN-ACK destination ports.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<ushort, Seldevel.PacketGenerator.PacketInformation> pendingPackets = new System.Collections.Concurrent.ConcurrentDictionary<ushort, Seldevel.PacketGenerator.PacketInformation>();

		/// <summary>
		/// Producer/consumer queue: SendPackets adds, ProcessSendQueue drains, and Stop's
		/// CompleteAdding ends the drain.
		/// </summary>
		private System.Collections.Concurrent.BlockingCollection<Seldevel.PacketGenerator.PacketInformation> sendQueue = new System.Collections.Concurrent.BlockingCollection<Seldevel.PacketGenerator.PacketInformation>();

		private decimal packetsSent;

		private System.Action threadPrioritySetter;

		private CoreLib.ContextEventArgs contextException;

		private EventHandler<PacketInformation> packetResponse;

		private bool started;

		private System.DateTime lastUpdate = System.DateTime.MinValue;

		private Dictionary<string, IconList> interfaces;

		private int sequenceNumber;

		private ushort ipIdentification;

		/// <summary>
		/// 40 is a 20-byte IPv4 header plus a 20-byte TCP header; 60 is a 40-byte IPv6 header plus
		/// 20 bytes of TCP. SendSyn uses the same values as literals.
		/// </summary>
		private const byte MaxAttempts = 3;

		private const int IPv4HeaderOverhead = 40;

		private const int IPv6HeaderOverhead = 60;

		private System.Threading.CancellationTokenSource cancellation;

		private System.Threading.AutoResetEvent timeoutSignal;

		private CoreLib.ToolbarConverter toolbarConverter;

		private const string PcapNotLoadableMessage = "WinPcap Library isn't loadable. Please install it.";

		[DllImport("wpcap", EntryPoint = "pcap_lib_version", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr PcapLibVersion();

		/// <summary>
		/// Two overloads of the same native entry point: one takes the IPv4 socket-address struct,
		/// the other the IPv6 one, as the source address for the neighbor lookup.
		/// </summary>
		[DllImport("iphlpapi", EntryPoint="ResolveIpNetEntry2", SetLastError=true)]
		private static extern int ResolveIpNetEntry2(ref ViewLoader.NeighborRow row, ref CoreLib.StubType sourceAddress);

		[DllImport("iphlpapi", EntryPoint="ResolveIpNetEntry2", SetLastError=true)]
		private static extern int ResolveIpNetEntry2(ref ViewLoader.NeighborRow row, ref CoreLib.AspectTree sourceAddress);

		public decimal PacketsSent
		{
			get
			{
				return packetsSent;
			}
			set
			{
				packetsSent = value;
			}
		}

		public Action ThreadPrioritySetter
		{
			get
			{
				return threadPrioritySetter;
			}
			set
			{
				threadPrioritySetter = value;
			}
		}

		/// <summary>
		/// True when more than 10 requests are waiting, e.g. 11 queued items.
		/// </summary>
		public bool IsOverScheduled { get { return sendQueue.Count > 10; } }

		/// <summary>
		/// Lock-free add/remove: the CompareExchange loop retries whenever another thread replaced
		/// the delegate between the read and the swap, so concurrent subscriptions are never lost.
		/// </summary>
		public event EventHandler<PacketInformation> OnPacketResponse
		{
			add
			{
				EventHandler<PacketInformation> eventHandler = packetResponse;
				EventHandler<PacketInformation> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<PacketInformation> value2 = (EventHandler<PacketInformation>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref packetResponse, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<PacketInformation> eventHandler = packetResponse;
				EventHandler<PacketInformation> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<PacketInformation> value2 = (EventHandler<PacketInformation>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref packetResponse, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public event CoreLib.ContextEventArgs ContextException
		{
			add
			{
				CoreLib.ContextEventArgs contextEventArgs = contextException;
				CoreLib.ContextEventArgs contextEventArgs2;
				do
				{
					contextEventArgs2 = contextEventArgs;
					CoreLib.ContextEventArgs value2 = (CoreLib.ContextEventArgs)Delegate.Combine(contextEventArgs2, value);
					contextEventArgs = Interlocked.CompareExchange(ref contextException, value2, contextEventArgs2);
				}
				while (contextEventArgs != contextEventArgs2);
			}
			remove
			{
				CoreLib.ContextEventArgs contextEventArgs = contextException;
				CoreLib.ContextEventArgs contextEventArgs2;
				do
				{
					contextEventArgs2 = contextEventArgs;
					CoreLib.ContextEventArgs value2 = (CoreLib.ContextEventArgs)Delegate.Remove(contextEventArgs2, value);
					contextEventArgs = Interlocked.CompareExchange(ref contextException, value2, contextEventArgs2);
				}
				while (contextEventArgs != contextEventArgs2);
			}
		}

		/// <summary>
		/// Starts only on the first call; later calls do nothing until the started flag is cleared.
		/// </summary>
		public void EnsureStarted()
		{
			if (!started)
			{
				started = true;
				Start();
			}
		}

		/// <summary>
		/// The sequence seed and IP identification both come from the calling thread's managed id,
		/// the latter truncated to 16 bits. Both worker tasks are created here, so the token
		/// source, timeout event and dictionary must exist before they start.
		/// </summary>
		public void Start()
		{
			interfaces = new Dictionary<string, IconList>();
			sequenceNumber = new Random(System.Threading.Thread.CurrentThread.ManagedThreadId).Next();
			ipIdentification = (ushort)System.Threading.Thread.CurrentThread.ManagedThreadId;
			cancellation = new System.Threading.CancellationTokenSource();
			timeoutSignal = new System.Threading.AutoResetEvent(false);
			toolbarConverter = new CoreLib.ToolbarConverter();
			System.Threading.Tasks.Task u = System.Threading.Tasks.Task.Factory.StartNew(HandleTimeouts, System.Threading.Tasks.TaskCreationOptions.LongRunning);
			System.Threading.Tasks.Task y = System.Threading.Tasks.Task.Factory.StartNew(RunSender, System.Threading.Tasks.TaskCreationOptions.LongRunning);
			System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
		}

		/// <summary>
		/// Closing every device and clearing the cache makes the next GetInterfaceCapture rebuild
		/// the entry with fresh source addresses and gateway MACs.
		/// </summary>
		private void OnNetworkAddressChanged(object sender, System.EventArgs e)
		{
			lock (interfaces)
			{
				foreach (IconList item in interfaces.Values)
				{
					item.PacketCommunicator.OnPacketArrival -= OnPacketArrival;
					item.PacketCommunicator.StopCapture();
					item.PacketCommunicator.Close();
				}
				interfaces.Clear();
			}
		}

		/// <summary>
		/// The timeout event is set so a thread blocked in WaitOne wakes and sees the cancellation;
		/// CompleteAdding lets the consuming enumerable in ProcessSendQueue end once the queue is
		/// empty.
		/// </summary>
		public void Stop()
		{
			if (started)
			{
				timeoutSignal.Set();
				cancellation.Cancel();
				sendQueue.CompleteAdding();
				toolbarConverter.Dispose();
				lock (interfaces)
				{
					foreach (KeyValuePair<string, IconList> item in interfaces)
					{
						item.Value.PacketCommunicator.StopCapture();
					}
				}
			}
		}

		/// <summary>
		/// Increments atomically and reinterprets as unsigned; after int.MaxValue the counter wraps
		/// to int.MinValue, which casts to 2147483648.
		/// </summary>
		private uint NextSequenceNumber()
		{
			return (uint)Interlocked.Increment(ref sequenceNumber);
		}

		private void ReleasePort(ushort port)
		{
			System.Net.Sockets.Socket value;
			if (boundSockets.TryRemove(port, out value))
			{
				value.Close();
				value.Dispose();
			}
		}

		/// <summary>
		/// Binding to port 0 lets the OS pick a free ephemeral port; the socket is kept open in
		/// boundSockets, and its port number becomes the probe's TCP source port and pendingPackets
		/// key.
		/// </summary>
		private ushort ReservePort(IPAddress address)
		{
			System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			socket.Bind(new IPEndPoint(address, 0));
			ushort num = (ushort)((IPEndPoint)socket.LocalEndPoint).Port;
			bool buc = boundSockets.TryAdd(num, socket);
			return num;
		}

		public void SendPackets(params PacketInformation[] packetRequests)
		{
			foreach (PacketInformation item in packetRequests)
			{
				bool buc = sendQueue.TryAdd(item);
			}
		}

		/// <summary>
		/// For each item, calling pcap_lib_version checks that the native pcap library loads; if
		/// not, the item is reported as timed out with a message and the loop goes on to the next
		/// one.
		/// </summary>
		private void ProcessSendQueue()
		{
			System.Threading.Thread.CurrentThread.Name = MemoryConverter.PublishGroup(1431);
			try
			{
				foreach (PacketInformation item in sendQueue.GetConsumingEnumerable())
				{
					try
					{
						string text = Marshal.PtrToStringAnsi(PcapLibVersion());
					}
					catch (DllNotFoundException)
					{
						item.SetDidTimeout(MemoryConverter.PublishGroup(1498));
						packetResponse(this, item);
						continue;
					}
					try
					{
						SendSyn(item);
					}
					catch (OperationCanceledException)
					{
						break;
					}
					catch (Exception ex2)
					{
						item.SetDidTimeout();
						packetResponse?.Invoke(this, item);
						contextException?.Invoke(ex2, item.CollectorID);
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex4)
			{
				contextException?.Invoke(ex4, ControlOptions.colorInstance);
			}
		}

		/// <summary>
		/// A null result from ToggleStream returns without sending or adding a pendingPackets
		/// entry. The source port is set after construction by reserving a real OS port.
		/// </summary>
		private void SendSyn(PacketInformation packetInformation)
		{
			IconList packetCommunicator;
			if (ToggleStream(packetInformation, out packetCommunicator) == null)
			{
				return;
			}
			EthernetPacket pkt;
			IPPacket iPPkt;
			BuildHeaders(packetCommunicator, packetInformation, out pkt, out iPPkt);
			TcpPacket tcpPacket = new TcpPacket((ushort)0, FormLoader.PublishGroup(packetInformation))
			{
				SequenceNumber = NextSequenceNumber(),
				AcknowledgmentNumber = 0u,
				Synchronize = true,
				WindowSize = 100
			};
			byte[] cargoData = WindowAttribute.colorInstance;
			// Payload length is PacketSize minus the header overhead, e.g. an IPv4 request of
			// PacketSize 100 asks QuoteDrive for 60 bytes; sizes of 40 or less (60 for IPv6) keep
			// the default cargo.
			if (packetInformation.TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				tcpPacket.SourcePort = ReservePort(packetCommunicator.SourceIPAddressIPv4);
				if (packetInformation.PacketSize > 40)
				{
					cargoData = CoreLib.IconTable.QuoteDrive(packetInformation.PacketSize - 40, packetInformation.Cargo);
				}
			}
			else
			{
				tcpPacket.SourcePort = ReservePort(packetCommunicator.SourceIPAddressIPv6);
				if (packetInformation.PacketSize > 60)
				{
					cargoData = CoreLib.IconTable.QuoteDrive(packetInformation.PacketSize - 60, packetInformation.Cargo);
				}
			}
			if (cargoData != null)
			{
				tcpPacket.PayloadData = cargoData;
			}
			// The layers must be linked before the updates, because the TCP checksum covers the
			// parent IP pseudo-header and lengths are computed from the nested payloads.
			iPPkt.PayloadPacket = tcpPacket;
			pkt.PayloadPacket = iPPkt;
			tcpPacket.UpdateCalculatedValues();
			tcpPacket.UpdateTcpChecksum();
			iPPkt.UpdateCalculatedValues();
			(iPPkt as IPv4Packet)?.UpdateIPChecksum();
			pkt.UpdateCalculatedValues();
			// Registered before SendPacket so that the capture of this same outgoing SYN, which
			// can arrive at once, already finds the entry.
			bool buc = pendingPackets.TryAdd(tcpPacket.SourcePort, packetInformation);
			packetCommunicator.PacketCommunicator.SendPacket(pkt);
		}

		/// <summary>
		/// Builds a RST answering the SYN-ACK: for a reply with seq 5000 and ack 1001 it sends seq
		/// 1001, ack 5001, from the reply's destination port back to the target.
		/// </summary>
		private void SendReset(PacketInformation packetInformation, TcpPacket reply)
		{
			IconList packetCommunicator;
			if (ToggleStream(packetInformation, out packetCommunicator) == null)
			{
				return;
			}
			EthernetPacket pkt;
			IPPacket iPPkt;
			BuildHeaders(packetCommunicator, packetInformation, out pkt, out iPPkt);
			TcpPacket tcpPacket = new TcpPacket(reply.DestinationPort, FormLoader.PublishGroup(packetInformation))
			{
				SequenceNumber = reply.AcknowledgmentNumber,
				AcknowledgmentNumber = reply.SequenceNumber + 1u,
				Reset = true,
				WindowSize = 100
			};
			iPPkt.PayloadPacket = tcpPacket;
			pkt.PayloadPacket = iPPkt;
			tcpPacket.UpdateCalculatedValues();
			tcpPacket.UpdateTcpChecksum();
			iPPkt.UpdateCalculatedValues();
			(iPPkt as IPv4Packet)?.UpdateIPChecksum();
			pkt.UpdateCalculatedValues();
			packetCommunicator.PacketCommunicator.SendPacket(pkt);
		}

		/// <summary>
		/// Assumes an Ethernet frame carrying IP; OnPacketArrival swallows any exception, so frames
		/// of other shapes are dropped silently.
		/// </summary>
		private void HandleCapturedPacket(SharpPcap.RawCapture capture)
		{
			IPPacket ipPacket = Packet.ParsePacket(capture.LinkLayerType, capture.Data).PayloadPacket as IPPacket;
			if (ipPacket.Version == IPVersion.IPv4)
			{
				if (ipPacket.Protocol == PacketDotNet.ProtocolType.Icmp)
				{
					IcmpV4Packet iCMPv4Packet = ipPacket.PayloadPacket as IcmpV4Packet;
					// The ICMPv4 payload quotes the original IP header followed by the TCP header;
					// offset 20 skips an options-free 20-byte IPv4 header to read the quoted TCP
					// source port.
					if (iCMPv4Packet.TypeCode == IcmpV4TypeCode.TimeExceeded)
					{
						ushort key = EndianBitConverter.Big.ToUInt16(iCMPv4Packet.PayloadData, 20);
						if (pendingPackets.TryRemove(key, out PacketInformation value))
						{
							value.SetDidReplyAtDate(capture.Timeval.Date);
							value.SetReplyAddress(ipPacket.SourceAddress);
							ReleasePort(key);
							packetResponse(this, value);
							return;
						}
					}
				}
				else if (ipPacket.Protocol == PacketDotNet.ProtocolType.Tcp)
				{
					TcpPacket tcpPacket = ipPacket.PayloadPacket as TcpPacket;
					// A SYN whose source port is pending is the probe itself seen on the wire: it
					// stamps the send time, which gives the entry a timeout, and wakes the timeout
					// thread to include it.
					if (tcpPacket.Synchronize && pendingPackets.TryGetValue(tcpPacket.SourcePort, out PacketInformation value2))
					{
						value2.SetSentAtDate(capture.Timeval.Date, CoreLib.QueueProvider.GetAbsoluteTime());
						timeoutSignal.Set();
					}
					else if (tcpPacket.Synchronize && tcpPacket.Acknowledgment && pendingPackets.TryRemove(tcpPacket.DestinationPort, out value2))
					{
						value2.SetDidReplyAtDate(capture.Timeval.Date);
						value2.SetReplyAddress(ipPacket.SourceAddress);
						SendReset(value2, tcpPacket);
						packetResponse(this, value2);
						ReleasePort(tcpPacket.DestinationPort);
					}
				}
			}
			else
			{
				if (ipPacket.Version != IPVersion.IPv6)
				{
					return;
				}
				if (ipPacket.Protocol == PacketDotNet.ProtocolType.IcmpV6)
				{
					IcmpV6Packet iCMPv6Packet = ipPacket.PayloadPacket as IcmpV6Packet;
					ByteArraySegment bytesHighPerformance = iCMPv6Packet.BytesSegment;
					// Offset 48 is the 8-byte ICMPv6 header plus the 40-byte quoted IPv6 header,
					// landing on the quoted TCP source port; it is read before the message type is
					// checked.
					ushort key2 = EndianBitConverter.Big.ToUInt16(bytesHighPerformance.Bytes, bytesHighPerformance.Offset + 48);
					if (iCMPv6Packet.Type == IcmpV6Type.TimeExceeded && pendingPackets.TryRemove(key2, out PacketInformation value3))
					{
						value3.SetDidReplyAtDate(capture.Timeval.Date);
						value3.SetReplyAddress(ipPacket.SourceAddress);
						ReleasePort(key2);
						packetResponse(this, value3);
					}
				}
				else
				{
					if (ipPacket.Protocol != PacketDotNet.ProtocolType.Tcp)
					{
						return;
					}
					TcpPacket tcpPacket2 = ipPacket.PayloadPacket as TcpPacket;
					if (tcpPacket2.Synchronize && pendingPackets.TryGetValue(tcpPacket2.SourcePort, out PacketInformation value4))
					{
						value4.SetSentAtDate(capture.Timeval.Date, CoreLib.QueueProvider.GetAbsoluteTime());
						timeoutSignal.Set();
					}
					else if (tcpPacket2.Synchronize && tcpPacket2.Acknowledgment && pendingPackets.TryRemove(tcpPacket2.DestinationPort, out value4))
					{
						value4.SetDidReplyAtDate(capture.Timeval.Date);
						value4.SetReplyAddress(ipPacket.SourceAddress);
						SendReset(value4, tcpPacket2);
						ReleasePort(tcpPacket2.DestinationPort);
						packetResponse(this, value4);
					}
				}
			}
		}

		/// <summary>
		/// Builds the cache entry under the lock, so concurrent callers for one interface open the
		/// device only once. The usability checks after the lock throw NoUsableIPStack with a
		/// message chosen by which source addresses exist.
		/// </summary>
		private IconList GetInterfaceCapture(NetworkInterface networkInterface)
		{
			IconList iconList;
			lock (interfaces)
			{
				if (interfaces.TryGetValue(networkInterface.Id, out iconList))
				{
					return iconList;
				}
				iconList = new IconList();
				LibPcapLiveDevice winPcapDevice = FindCaptureDevice(networkInterface);
				OpenCaptureDevice(winPcapDevice);
				iconList.PacketCommunicator = winPcapDevice;
				iconList.SourceMacAddress = networkInterface.GetPhysicalAddress();
				iconList.SourceIPAddressIPv4 = CoreLib.IconTable.PublishGroup(networkInterface, System.Net.Sockets.AddressFamily.InterNetwork);
				iconList.SourceIPAddressIPv6 = CoreLib.IconTable.PublishGroup(networkInterface, System.Net.Sockets.AddressFamily.InterNetworkV6);
				if (iconList.SourceIPAddressIPv4 != null)
				{
					PhysicalAddress physicalAddress = ResolveGatewayMacAddress(networkInterface, System.Net.Sockets.AddressFamily.InterNetwork);
					if (physicalAddress != null)
					{
						iconList.GatewayMacAddressIPv4 = physicalAddress;
					}
				}
				if (iconList.SourceIPAddressIPv6 != null)
				{
					PhysicalAddress physicalAddress2 = null;
					// IPv6 gateway resolution may throw; on failure or a null result the IPv4
					// gateway's MAC is tried instead for IPv6 frames.
					try
					{
						physicalAddress2 = ResolveGatewayMacAddress(networkInterface, System.Net.Sockets.AddressFamily.InterNetworkV6);
					}
					catch
					{
					}
					if (physicalAddress2 == null)
					{
						physicalAddress2 = ResolveGatewayMacAddress(networkInterface, System.Net.Sockets.AddressFamily.InterNetwork);
					}
					if (physicalAddress2 != null)
					{
						iconList.GatewayMacAddressIPv6 = physicalAddress2;
					}
				}
				interfaces.Add(networkInterface.Id, iconList);
			}
			if (!iconList.CanSendIPv4 && !iconList.CanSendIPv6)
			{
				if (iconList.SourceIPAddressIPv4 == null && iconList.SourceIPAddressIPv6 == null)
				{
					throw new NetworkInterfaceDiscoveryException(MemoryConverter.PublishGroup(1599), NetworkInterfaceDiscoveryException.DiscoveryFailureType.NoUsableIPStack);
				}
				if (iconList.SourceIPAddressIPv4 != null)
				{
					throw new NetworkInterfaceDiscoveryException(MemoryConverter.PublishGroup(1757), NetworkInterfaceDiscoveryException.DiscoveryFailureType.NoUsableIPStack);
				}
				if (iconList.SourceIPAddressIPv6 != null)
				{
					throw new NetworkInterfaceDiscoveryException(MemoryConverter.PublishGroup(1899), NetworkInterfaceDiscoveryException.DiscoveryFailureType.NoUsableIPStack);
				}
			}
			return iconList;
		}

		/// <summary>
		/// Picks IPv4 or IPv6 framing by the target's address family and throws if the interface
		/// cannot send that family. The Ethernet type is left as None here and filled in by the
		/// later update calls on the finished packet.
		/// </summary>
		private void BuildHeaders(IconList capture, PacketInformation packetInformation, out EthernetPacket ethernetPacket, out IPPacket ipPacket)
		{
			if (packetInformation.TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				if (!capture.CanSendIPv4)
				{
					throw new Exception(MemoryConverter.PublishGroup(2041));
				}
				ethernetPacket = new EthernetPacket(capture.SourceMacAddress, capture.GatewayMacAddressIPv4, EthernetType.None);
				IPv4Packet iPv4Packet = new IPv4Packet(capture.SourceIPAddressIPv4, packetInformation.TargetAddress)
				{
					Id = ipIdentification,
					Protocol = PacketDotNet.ProtocolType.Tcp,
					TimeToLive = (int)packetInformation.Hop,
					TypeOfService = (int)packetInformation.ToS
				};
				ipPacket = iPv4Packet;
			}
			else
			{
				if (!capture.CanSendIPv6)
				{
					throw new Exception(MemoryConverter.PublishGroup(2241));
				}
				ethernetPacket = new EthernetPacket(capture.SourceMacAddress, capture.GatewayMacAddressIPv6, EthernetType.None);
				IPv6Packet iPv6Packet = new IPv6Packet(capture.SourceIPAddressIPv6, packetInformation.TargetAddress)
				{
					HopLimit = (int)packetInformation.Hop,
					NextHeader = PacketDotNet.ProtocolType.Tcp,
					TrafficClass = (int)packetInformation.ToS
				};
				ipPacket = iPv6Packet;
			}
		}

		/// <summary>
		/// Joins the first six bytes, each formatted with a format string from the string table,
		/// using a separator also taken from it.
		/// </summary>
		private string FormatMacAddress(byte[] address)
		{
			string text = MemoryConverter.PublishGroup(2441);
			IEnumerable<byte> value = Enumerable.Take(address, 6);
			return string.Join(text, Enumerable.Select(value, (byte part) => part.ToString(MemoryConverter.PublishGroup(3917))));
		}

		/// <summary>
		/// Takes the first gateway of the requested family; with none configured the result is
		/// null. The gateway address is marshalled into the row's 28-byte address field and the
		/// interface's own address is passed as the source.
		/// </summary>
		private PhysicalAddress ResolveGatewayMacAddress(NetworkInterface networkInterface, AddressFamily addressFamily)
		{
			IPAddress addr = CoreLib.IconTable.PublishGroup(networkInterface, addressFamily);
			IPInterfaceProperties pm = networkInterface.GetIPProperties();
			IPAddress iPAddress = pm.GatewayAddresses.Select((GatewayIPAddressInformation cli) => cli.Address).FirstOrDefault((IPAddress gateway) => gateway.AddressFamily == addressFamily);
			if (iPAddress == null)
			{
				return null;
			}
			NeighborRow neighborRow = default(NeighborRow);
			neighborRow.address = new byte[28];
			neighborRow.physicalAddress = new byte[32];
			neighborRow.state = NeighborState.Reachable;
			if (addressFamily == AddressFamily.InterNetwork)
			{
				neighborRow.interfaceIndex = (uint)pm.GetIPv4Properties().Index;
				CoreLib.StubType @struct = new CoreLib.StubType(iPAddress);
				int num = Marshal.SizeOf(@struct);
				IntPtr intPtr = Marshal.AllocHGlobal(num);
				Marshal.StructureToPtr(@struct, intPtr, fDeleteOld: true);
				Marshal.Copy(intPtr, neighborRow.address, 0, num);
				Marshal.FreeHGlobal(intPtr);
				CoreLib.StubType struct2 = new CoreLib.StubType(addr);
				int num2 = ResolveIpNetEntry2(ref neighborRow, ref struct2);
				// 67 means no entry could be resolved and yields null; any other non-zero code
				// becomes a Win32Exception.
				switch (num2)
				{
				case 67:
					return null;
				default:
					throw new Win32Exception(num2);
				case 0:
					break;
				}
			}
			else
			{
				neighborRow.interfaceIndex = (uint)pm.GetIPv6Properties().Index;
				CoreLib.AspectTree driver = new CoreLib.AspectTree(iPAddress);
				int num3 = Marshal.SizeOf(driver);
				IntPtr intPtr2 = Marshal.AllocHGlobal(num3);
				Marshal.StructureToPtr(driver, intPtr2, fDeleteOld: true);
				Marshal.Copy(intPtr2, neighborRow.address, 0, num3);
				Marshal.FreeHGlobal(intPtr2);
				CoreLib.AspectTree stub = new CoreLib.AspectTree(addr);
				int num4 = ResolveIpNetEntry2(ref neighborRow, ref stub);
				switch (num4)
				{
				// For IPv6, 87 is also treated as "no result" alongside 67.
				case 67:
				case 87:
					return null;
				default:
					throw new Win32Exception(num4);
				case 0:
					break;
				}
			}
			// Only the first six bytes are kept, the length of an Ethernet MAC.
			return new PhysicalAddress(Enumerable.ToArray(Enumerable.Take(neighborRow.physicalAddress, 6)));
		}

		private LibPcapLiveDevice FindCaptureDevice(NetworkInterface networkInterface)
		{
			// A pcap device matches when its name contains the adapter's Id; the first match wins.
			LibPcapLiveDevice winPcapDevice = Enumerable.FirstOrDefault(CaptureDeviceList.Instance, (ICaptureDevice device) => device.Name.Contains(networkInterface.Id)) as LibPcapLiveDevice;
			if (winPcapDevice == null)
			{
				throw new NetworkInterfaceDiscoveryException(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(2444), networkInterface.Id), NetworkInterfaceDiscoveryException.DiscoveryFailureType.LivePacketDeviceMatch);
			}
			return winPcapDevice;
		}

		/// <summary>
		/// Raw frames are built with Ethernet headers, so any other link type is refused. The read
		/// timeout is 1000 ms, and the filter and handler are set before StartCapture so no frame
		/// is seen unfiltered or unhandled.
		/// </summary>
		private void OpenCaptureDevice(LibPcapLiveDevice device)
		{
			device.Open(DeviceModes.MaxResponsiveness, 1000);
			if (device.LinkType != LinkLayers.Ethernet)
			{
				throw new Exception(MemoryConverter.PublishGroup(2559));
			}
			string text = MemoryConverter.PublishGroup(2650);
			device.Filter = text;
			device.OnPacketArrival += OnPacketArrival;
			device.StartCapture();
		}

		/// <summary>
		/// Each pass expires entries whose TimeoutTimestamp has passed and finds the nearest future
		/// one; 0 means not yet seen on the wire, so it is skipped. With now 1000 and timestamps
		/// 900, 1500 and 0, port 900's entry times out and the thread waits 500 ticks or until
		/// signalled.
		/// </summary>
		private void HandleTimeouts()
		{
			System.Threading.Thread.CurrentThread.Name = MemoryConverter.PublishGroup(3090);
			while (!cancellation.IsCancellationRequested)
			{
				List<ushort> list = new List<ushort>();
				long num = CoreLib.QueueProvider.GetAbsoluteTime();
				long num2 = long.MaxValue;
				foreach (KeyValuePair<ushort, PacketInformation> item in pendingPackets)
				{
					long timeoutTimestamp = item.Value.TimeoutTimestamp;
					if (timeoutTimestamp == 0L)
					{
						continue;
					}
					if (timeoutTimestamp <= num)
					{
						list.Add(item.Key);
					}
					else if (timeoutTimestamp < num2)
					{
						num2 = timeoutTimestamp;
					}
				}
				foreach (ushort item2 in list)
				{
					// The port is released even when another thread already removed the entry,
					// which can only close an already-closed socket entry once because TryRemove
					// guards it.
					ReleasePort(item2);
					if (pendingPackets.TryRemove(item2, out PacketInformation value))
					{
						value.SetDidTimeout();
						packetResponse?.Invoke(this, value);
					}
				}
				if (num2 <= num)
				{
					continue;
				}
				// With no timed entries the wait has no limit; a captured SYN or Stop sets the
				// event to wake it.
				if (num2 == long.MaxValue)
				{
					timeoutSignal.WaitOne();
					continue;
				}
				TimeSpan timeout = TimeSpan.FromTicks(num2 - num);
				bool buc = timeoutSignal.WaitOne(timeout);
			}
		}

		/// <summary>
		/// ThreadPrioritySetter runs on the sender thread itself, so it can adjust that thread
		/// before the queue is drained.
		/// </summary>
		private void RunSender()
		{
			ThreadPrioritySetter();
			ProcessSendQueue();
		}

		private void OnPacketArrival(object sender, SharpPcap.PacketCapture e)
		{
			try
			{
				HandleCapturedPacket(e.GetPacket());
			}
			catch
			{
			}
		}
	}
}
