using System;
using CoreLib;
using Newtonsoft.Json.Linq;

namespace Seldevel.PacketGenerator
{
	/// <summary>
	/// Sends probes and reports each one back, answered, timed out or refused, through
	/// OnPacketResponse; failures go to ContextException with the collector they belong to.
	/// </summary>
	public interface IPacketGenerator
	{
		decimal PacketsSent { get; set; }

		/// <summary>Run by the generator's own threads to set their priority.</summary>
		Action ThreadPrioritySetter { get; set; }

		/// <summary>True while the generator has more outstanding probes than it should.</summary>
		bool IsOverScheduled { get; }

		event ContextEventArgs ContextException;

		event EventHandler<PacketInformation> OnPacketResponse;

		void Start();

		void EnsureStarted();

		void Stop();

		void SendPackets(params PacketInformation[] packetRequests);
	}

	/// <summary>
	/// The settings of one kind of packet generator.
	/// </summary>
	public interface IPacketGeneratorSettings
	{
		JObject SerializeAsJObject();
	}
}
