/*
 * Implements IPacketGenerator by running the system ping command once per request instead of using
 * sockets. SendPackets builds a command line from each request's hop, timeout and target, runs it,
 * reads all its output and lets QuoteDrive record a reply address and latency, or a timeout, on
 * that request. OnPacketResponse handlers then get the updated request, while an exception goes to
 * ContextException handlers instead. Start, Stop and EnsureStarted only change the running flag
 * and token.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using static System.Net.NetworkInformation.IPStatus;
using Seldevel.PacketGenerator;

namespace CoreLib
{
	public class AddinToken : IPacketGenerator
	{
		private readonly CancellationTokenSource aau = new CancellationTokenSource();
		private const string aax = "ping -n -c 1 -t {hop} -W {timeout} {target}";
		private decimal colorInstance;
		private Action aar;
		private ContextEventArgs aas;
		private EventHandler<PacketInformation> aat;
		private CancellationToken aav;
		/// <summary>
		/// Running flag: Stop returns early unless it is set, so Cancel is called at most once per
		/// Start.
		/// </summary>
		private bool aaw;

		public decimal PacketsSent
		{
			get { return colorInstance;}
			set { colorInstance = value; }
		}

		public Action ThreadPrioritySetter
		{
			get { return aar; }
			set { aar = value; }
		}

		public event ContextEventArgs ContextException
		{
			// Lock-free add: combines onto a snapshot and swaps it in only if no other thread
			// changed aas meanwhile, otherwise retries with the value CompareExchange returned.
			add
			{
				ContextEventArgs current = aas;
				ContextEventArgs previous;
				do
				{
					previous = current;
					var combined = (ContextEventArgs)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref aas, combined, previous);
				} while (current != previous);
			}
			// Same retry loop with Delegate.Remove; removing an absent handler leaves the list as
			// it is.
			remove
			{
				ContextEventArgs current = aas;
				ContextEventArgs previous;
				do
				{
					previous = current;
					var remaining = (ContextEventArgs)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref aas, remaining, previous);
				} while (current != previous);
			}
		}

		public event EventHandler<PacketInformation> OnPacketResponse
		{
			add
			{
				EventHandler<PacketInformation> current = aat;
				EventHandler<PacketInformation> previous;
				do
				{
					previous = current;
					var combined = (EventHandler<PacketInformation>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref aat, combined, previous);
				} while (current != previous);
			}
			remove
			{
				EventHandler<PacketInformation> current = aat;
				EventHandler<PacketInformation> previous;
				do
				{
					previous = current;
					var remaining = (EventHandler<PacketInformation>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref aat, remaining, previous);
				} while (current != previous);
			}
		}

		/// <summary>
		/// This instance does not use sockets, so it's never overscheduled
		/// </summary>
		public bool IsOverScheduled { get { return false; } }

		public void Stop()
		{
			if (!aaw)
				return;
			aaw = false;
			aau.Cancel();
		}
		public void Start()
		{
			aaw = true;
			aav = aau.Token;
		}

		public void EnsureStarted()
		{
			if (aaw)
				return;
			Start();
		}

		private string PublishGroup(string colorInstance, IPAddress nextAddress, TimeSpan rootNode, ushort nameAvailable, int queryHandle)
		{
			// The timeout is the rounded Timeout seconds; e.g. Timeout 2.6 s and Hop 3 give
			// "-t 3 -W 3". The template has no {packetSize}, so that replacement changes nothing.
			return colorInstance.Replace("{hop}", nameAvailable.ToString())
				.Replace("{timeout}", Math.Round(rootNode.TotalSeconds).ToString())
				.Replace("{target}", nextAddress.ToString())
				.Replace("{packetSize}", queryHandle.ToString());
		}

		private void QuoteDrive(PacketInformation colorInstance, string nextAddress)
		{
			// A "From <address> icmp_seq=..." line is a router's reply (such as time to live
			// exceeded); the text between "From " and " icmp_seq" is parsed as its address.
			if (nextAddress.Contains("From "))
			{
				var root = IPAddress.Parse(nextAddress.Split(new[] { "From ", " icmp_seq" }, 3, StringSplitOptions.RemoveEmptyEntries)[1]);

				// Any output matching neither pattern falls through to SetDidTimeout.
				colorInstance.SetDidReplyNow();
				colorInstance.SetReplyAddress(root);

			}
			else if (nextAddress.Contains("time="))
			{
				// Same split for an echo reply: "... ttl=57 time=12.3 ms" gives piece 1, "12.3",
				// as the latency, and the reply address is the target itself.
				float rate = float.Parse(nextAddress.Split(new[] { "time=", " ms" }, 3, StringSplitOptions.RemoveEmptyEntries)[1]);
				colorInstance.SetLatency(rate);
				colorInstance.SetReplyAddress(colorInstance.TargetAddress);
			}
			else
				colorInstance.SetDidTimeout();
		}

		/// <summary>
		/// Callers of this async void method cannot await it or see its exceptions, so each
		/// packet's failure is caught in the loop. Requests run one after another, each waiting for
		/// its ping.
		/// </summary>
		public async void SendPackets(params PacketInformation[] packetRequests)
		{
			foreach (var text in packetRequests)
			{
				try
				{
					var text2 = PublishGroup("ping -n -c 1 -t {hop} -W {timeout} {target}", text.TargetAddress, text.Timeout, text.Hop, text.PacketSize);
					char[] separator = new char[1]
					{
						' '
					};
					string[] array = text2.Split(separator, 2);
					var text3 = array[0];
					var text4 = array[1];
					var process = new System.Diagnostics.Process();
					process.StartInfo = new ProcessStartInfo
					{
						FileName = text3,
						Arguments = text4,
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						UseShellExecute = false
					};
					// Send time is stamped before the process starts, so it includes process
					// start-up.
					text.SetSentNow();
					process.Start();
					string text5 = await process.StandardOutput.ReadToEndAsync();
					process.Kill();
					QuoteDrive(text, text5);
					if (aat != null)
						aat(this, text);
					process = null;
				}
				catch (Exception ex)
				{
					// Passes the exception with the request's CollectorID; the loop then goes on
					// to the next request.
					if (aas != null)
						aas(ex, text.CollectorID);
				}
			}
		}
	}
}
