using System;
using CoreLib;
using MagHubShared;
using Newtonsoft.Json.Linq;
using Seldevel.Licensing;

namespace Seldevel.PacketGenerator
{
	/// <summary>
	/// A kind of packet generator the program offers as a ping type: how to make the generator
	/// and its settings, and the licence mode it needs.
	/// </summary>
	public class PacketGenInfo
	{
		/// <summary>The ping type ID that configurations store.</summary>
		public string ID { get; set; }

		public string Name { get; set; }

		public GenericPacketType GenericPacketType { get; set; }

		public LicenseStatusMode RequiredLicenseMode { get; set; }

		public Func<PacketGenInfo, IPacketGenerator> CreateGenerator { get; set; }

		public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; set; }

		public PcitureScope SettingMetaFactory { get; set; }

		/// <summary>What a plug-in ping type was registered with (its folder and files).</summary>
		public JObject OtherParameters { get; set; }
	}
}
