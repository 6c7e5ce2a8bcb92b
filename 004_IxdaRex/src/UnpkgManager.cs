/*
 * Sends ICMP echo requests described by PacketInformation objects using Ping.SendAsync, and writes
 * each outcome back onto the same object before raising OnPacketResponse. Each request gets its
 * own Ping, and the request travels as the async user state so the completion handler can find it.
 * Send failures go to ContextException with the request's collector ID. A settings class supplies
 * the TCP port that FormLoader reads.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using CoreLib;
using Seldevel.Common;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IxdaRex
{
    /// <summary>
    /// Start, Stop and EnsureStarted only toggle the started flag; SendPackets does not consult it.
    /// </summary>
    [Obsolete("This generator is a demo of the .NET System.Net.NetworkInformation.Ping. It doesn't really work and should not be used")]
	public class BuilderDictionary : IPacketGenerator
	{
		decimal packetsSent;
		public decimal PacketsSent { get => packetsSent; set => packetsSent = value; }

		System.Action threadPrioritySetter;
		public System.Action ThreadPrioritySetter { get => threadPrioritySetter; set => threadPrioritySetter = value; }

		public bool IsOverScheduled => false;
		
		public BuilderDictionary()
		{

		}
		
		public event ContextEventArgs ContextException;

		public event EventHandler<PacketInformation> OnPacketResponse;

		bool started;
		public void Stop()
		{
			if (!started)
				return;

			started = false;
		}

		public void Start()
		{
			started = true;
		}

		public void EnsureStarted()
		{
			if (!started)
				Start();
		}

		/// <summary>
		/// Success records round-trip latency and reply address. TtlExpired counts as a reply from
		/// an intermediate hop, so it stores the reply time and the hop's address. Any other status
		/// is a timeout, including a missing reply, which the null check maps to Unknown.
		/// </summary>
		void EnableReference(object sender, PingCompletedEventArgs e)
		{
			PacketInformation block = (PacketInformation)e.UserState;
			IPStatus status = e.Reply?.Status ?? IPStatus.Unknown;
			if (status != IPStatus.Success)
			{
				if (status != IPStatus.TtlExpired)
				{
					block.SetDidTimeout();
				}
				else
				{
					block.SetDidReplyAtTimestamp(CoreLib.QueueProvider.GetAbsoluteTime());
					block.SetReplyAddress(e.Reply.Address);
				}
			}
			else
			{
				block.SetLatency(e.Reply.RoundtripTime);
				block.SetReplyAddress(e.Reply.Address);
			}

			// Reads the event into a local before invoking, so a handler removed on another thread
			// between the null check and the call cannot cause a null invoke.
			EventHandler<PacketInformation> _onPacketResponse = OnPacketResponse;
			_onPacketResponse?.Invoke(this, block);
		}

		public void SendPackets(params PacketInformation[] packetRequests)
		{
			PacketInformation[] array = packetRequests;
			for (int i = 0; i < array.Length; i++)
			{
				PacketInformation enumValues = array[i];
				try
				{
					Ping p = new Ping();
					p.PingCompleted += EnableReference;
					// The TTL comes from the request's hop count, and the true argument sets the
					// don't-fragment flag.
					PingOptions options = new PingOptions((int)enumValues.Hop, true);
					// Subtracts 28 bytes for the 20-byte IPv4 header and 8-byte ICMP header, then
					// fills the payload with space bytes; e.g. PacketSize 64 gives 36 bytes. A
					// size below 28 makes Enumerable.Repeat throw, which the catch reports.
					byte[] buffer = Enumerable.Repeat((byte)32, enumValues.PacketSize - 28).ToArray();
					int timeout = (int)enumValues.Timeout.TotalMilliseconds;
					// The send time is stamped just before SendAsync, so the recorded time
					// excludes buffer setup.
					enumValues.SetSentNow();
					p.SendAsync(enumValues.TargetAddress, timeout, buffer, options, enumValues);
				}
				catch (Exception exception)
				{
					// A failure for one request is reported and the loop continues with the rest.
					ContextException(exception, enumValues.CollectorID);
				}
			}
		}
	}

	/// <summary>
	/// Generator settings whose only value is a TCP port, defaulting to 80 through the Setting
	/// attribute.
	/// </summary>
	public class TextFileDictionary : SettingsBase, IPacketGeneratorSettings
	{
		ushort tcpPort;
		[Setting((ushort)80, default(ProductOS), true)]
		public ushort TCPPort { get => tcpPort; set => tcpPort = value; }
	}
}
