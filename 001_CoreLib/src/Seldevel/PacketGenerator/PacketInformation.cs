/*
 * Records one probe packet: what was sent, where it went, with which hop and timeout, and what
 * came back. When the packet goes out, the send setters fill TimeSent and the timeout deadline;
 * when a reply arrives, the reply setters fill Latency. The timeout, not-participating and ignored
 * setters instead store marker values in Latency, and the Is* status properties read these back
 * through DriveSet. A send setter must run before any reply setter, because latency is measured
 * from TimeSent.
 */
using System;
using System.Net;
using CoreLib;

namespace Seldevel.PacketGenerator
{
	public class PacketInformation
	{

		public PacketInformation (
			string collectorID,
			DateTime traceDateTime,
			IPAddress targetAddress,
			string packetTypeID,
			ushort hop,
			int packetSize,
			TimeSpan timeout,
			TimeSpan timeToSend,
			byte tos,
			byte[] cargo,
			bool allowFragmentation,
			string networkInterface)
		{
			CollectorID = collectorID;
			TargetAddress = targetAddress;
			TraceDateTime = traceDateTime;
			PacketTypeID = packetTypeID;
			Hop = hop;
			PacketSize = packetSize;
			Timeout = timeout;
			TimeToSend = timeToSend;
			ToS = tos;
			Cargo = cargo;
			AllowFragmentation = allowFragmentation;
			NetworkInterface = networkInterface;
		}

		/// <summary>
		/// This hop value marks a probe aimed at the target itself rather than at a given hop; 0xff
		/// is 255.
		/// </summary>
		public static ushort MaxTTL = 0xff;

		public string CollectorID { get; private set; }
		public DateTime TraceDateTime { get; private set; }
		public IPAddress TargetAddress { get; private set; }
		/// <summary>
		/// Stays null until one of the setters below assigns it; the timeout-style setters assign
		/// IPAddress.None.
		/// </summary>
		public IPAddress ReplyAddress { get; private set; }
		public string PacketTypeID { get; private set; }
		public ushort Hop { get; private set; }
		public int PacketSize { get; private set; }
		public byte ToS { get; private set; }
		public byte[] Cargo { get; private set; }
		public bool AllowFragmentation { get; private set; }
		public TimeSpan Timeout { get; private set; }
		public TimeSpan TimeToSend { get; private set; }

		/// <summary>
		/// Holds either a measured round trip in milliseconds or a status marker set by the setters
		/// below.
		/// </summary>
		public float Latency { get; private set; }
		public bool IsTimeout { get => DriveSet.QuoteDrive (Latency); }
		public bool IsNotParticipating { get => DriveSet.UncheckPane (Latency); }
		public bool IsTimeoutOrNotParticipating { get => DriveSet.NavigateControl (Latency); }
		public bool IsIgnore { get => DriveSet.AllocateFile (Latency); }

		public string RefusedMessage { get; private set; }
		public string NetworkInterface { get; private set; }
		public long TimeSent { get; private set; }

		public IPacketGeneratorSettings GeneratorSettings { get; set; }
		public long TimeoutTimestamp { get; private set; }

		public bool IsIPv4 { get => TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork; }
		public bool IsIPv6 { get => TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6; }

		public void SetDidTimeout ()
		{
			ReplyAddress = IPAddress.None;
			Latency = DriveSet.avd;
		}

		public void SetDidTimeout (string msg)
		{
			ReplyAddress = IPAddress.None;
			Latency = DriveSet.avd;
			RefusedMessage = msg;
		}

		public void SetReplyAddress (IPAddress address)
		{
			ReplyAddress = address;
		}

		public void SetSentNow ()
		{
			TimeSent = QueueProvider.GetAbsoluteTime();
			// For example, a 2 s Timeout adds 20,000,000 ticks to TimeSent to give the deadline.
			TimeoutTimestamp = TimeSent + Timeout.Ticks;
		}

		public void SetSentAtDate (DateTime dt, long stopwatchNowTimestamp)
		{
			TimeSent = dt.Ticks;
			// The deadline counts from the passed timestamp, not from dt.
			TimeoutTimestamp = stopwatchNowTimestamp + Timeout.Ticks;
		}

		public void SetDidReplyNow ()
		{
			// Takes the ticks elapsed since TimeSent and converts them to milliseconds; for
			// example, 15,000 ticks give 1.5.
			Latency = (float) TimeSpan.FromTicks (QueueProvider.GetAbsoluteTime() - TimeSent).TotalMilliseconds;
		}

		public void SetDidReplyAtDate (DateTime dt)
		{
			Latency = (float) TimeSpan.FromTicks (dt.Ticks - TimeSent).TotalMilliseconds;
		}

		public void SetDidReplyAtTimestamp (long timeReceived)
		{
			Latency = (float) TimeSpan.FromTicks (timeReceived - TimeSent).TotalMilliseconds;
		}

		public void SetLatency (float latency)
		{
			Latency = latency;
		}

		public void MakeTargetProbe ()
		{
			Hop = MaxTTL;
		}

		public bool IsTargetProbe { get => Hop == MaxTTL; }

		/// <summary>
		/// Reads ReplyAddress, so a reply or status setter must have run first.
		/// </summary>
		public bool IsTargetIP { get => ReplyAddress.Equals (TargetAddress); }

		public void SetNotParticipating (string message = null)
		{
			ReplyAddress = IPAddress.None;
			Latency = DriveSet.nextAddress;
			RefusedMessage = message;
		}

		public void SetIgnored ()
		{
			ReplyAddress = IPAddress.None;
			Latency = DriveSet.queryHandle;
		}

	}
}
