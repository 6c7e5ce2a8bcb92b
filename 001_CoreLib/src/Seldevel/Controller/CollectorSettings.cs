using CoreLib;
using MetaUI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using static Seldevel.Common.LocalizationStore;

namespace Seldevel.Controller
{
    /// <summary>
    /// Controller Settings used to store the full settings for your Collector. 
    /// Settings are SERIALIZED to JSON and persisted in the .SELDEVEL patch file. 
    /// Properties are flagged with the attribute [Seldevel.Settings.Setting], in 
    /// which case they GET PERSISTED following configuration file export.
    /// Use [MetaUI.MetaSettingIgnore] to exclude a property from the settings window
    /// </summary>
    [MetaSettingOption(MemberInclusion.OptOut)] //The MSO approach is 'OptOut' which is to say that only the Properties flagged with MSI Attribute [MetaSettingIgnore] (or a an [MetaUIHint(UIHints.Hidden)]) will be excluded from rendering in the Settings Window. 
    public class CollectorSettings : SettingsBase
    {
        public CollectorSettings(string pingTypeID, 
            TimeSpan traceInterval,
            byte maxHops,
            int maxTraceCount,
            TimeSpan timeToRun,
            TimeSpan timeout,
            TimeSpan interHopDelay,
            string dataFolder,
            DateTime scheduleDatime,
            RepeatAt scheduleRepeat)
        {
            // The schedule date and repeat arguments are accepted but not stored here.
            PingTypeID = pingTypeID;
            TraceInterval = traceInterval;
            MaxHops = maxHops;
            MaxTraceCount = maxTraceCount;
            TimeToRun = timeToRun;
            Timeout = timeout;
            InterHopDelay = interHopDelay;
            DataFolder = dataFolder;
        }
        public CollectorSettings() { }

        #region IPingSettings Members
        [Setting]
        public string PingTypeID { get; set; }

        [Setting(typeof(TimeSpan), "0:00:05:00.0")]
        public TimeSpan AggregationBucketSize { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:02.5", CanCopy = false)]
        public TimeSpan TraceInterval { get; set; }
        /// <summary>maxHops param in pingsender</summary>
        [Setting((byte)35)]
        public byte MaxHops { get; set; }
        /// <summary>Every trace to the target is one "round". Maximum # of rounds to run</summary>
        [Setting(0)]//0=infinite
        public int MaxTraceCount { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:00.0")]
        public TimeSpan TimeToRun { get; set; }
        /// <summary>timeout param in pingsender</summary>
        [Setting(typeof(TimeSpan), "0:00:00:03.0")]
        public TimeSpan Timeout { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:00.00")]
        public TimeSpan InterHopDelay { get; set; }
        [Setting]
        public string DataFolder { get; set; }

        #endregion
        [Setting(56)]
        public int PacketSize { get; set; }

        /// <summary>The type of packet to send, out of icmp, tcp, https, etc.</summary>
        public IPacketGeneratorSettings PacketGenSettings
        {
            get
            {
                if (_packetGenSettings == null)
                {
                    InitPacketGenSettings();
                }

                return _packetGenSettings;
            }
            set { _packetGenSettings = value; }
        }       
        IPacketGeneratorSettings _packetGenSettings;


        /// <summary>
        /// Creates packet gen settings on first access
        /// **Note** Requries PacketGenerator.Info and PingType to be configured
        /// </summary>
        void InitPacketGenSettings()
        {
            PacketGenInfo info = null;

            if (string.IsNullOrEmpty(PingTypeID))
            {
                // With no ping type chosen, the first registered packet generator is used and its
                // ID is written back, so later reads and serialization see a concrete type instead
                // of an empty one.
                info = DirectoryManager.PacketGenInstances[0];
                PingTypeID = info.ID;
            }
            else
            {
                // A configured ID that matches no registered generator leaves info null; the
                // fallback below then uses the first generator instead of failing.
                info = DirectoryManager.PacketGenInstances.FirstOrDefault(i => PathCollection.PublishGroup(i.ID, PingTypeID));
            }

            if (info == null)
            {
                info = DirectoryManager.PacketGenInstances.First();
            }

            IPacketGeneratorSettings pgs = info.CreateSettings(info);

            // Stored JSON takes precedence over the generator's fresh defaults; the defaults are
            // serialized only when nothing was persisted, so a loaded configuration keeps its
            // packet options.
            if (PacketGenSettingsJSON == null)
            {
                PacketGenSettingsJSON = pgs.SerializeAsJObject();
            }

            // Deserializing into the runtime type of the freshly created settings means the JSON
            // is read as that generator's concrete settings class rather than the interface.
            _packetGenSettings = (IPacketGeneratorSettings)SettingsBase.Deserialize(PacketGenSettingsJSON, pgs.GetType());
        }

        [Setting]
        [MetaSettingIgnore]
        public JObject PacketGenSettingsJSON { get; set; }

        [Setting(true)]
        public bool AllowPacketFragmentation { get; set; }
        bool _firstCopy = true;

        [Setting]
        public string NetworkInterface { get; set; }


        [Setting]
        public bool FinalHopOnly { get; set; }

        /// <summary>ToS header field value in IPv4 packet</summary>
        [Setting]
        public byte TosDSCPHeaderByte { get; set; }

        [Setting(-1)]
        public int StartingHop { get; set; }

        [Setting]
        public bool UseNonThreadingNameLookups { get; set; }
        [Setting(100)]
        public int MaxConcurrentRequests { get; set; }

        

        #region Advanced Cargo Components
        // ***Experimental***
        // Collector option to specify a follow up packet that contains
        // an array of bytes; this will be sent immediately following packets
        // that include time stamp data.
        // The motivation for this is to allow accurate timing measures for bandwidth
        // during speed test experiements. 
        [Setting(AdvancedCargo.Default)]
        public AdvancedCargo AdvCargo { get; set; }

        // For now we only allow simple strings
        [Setting]
        public string AdvCargoValue { get; set; }
        [Setting]
        public String AdvCargoFilePath { get; set; }


        /// <summary>
        /// Returns the cargo bytes dependent on what cargo value is set
        /// </summary>
        [MetaSettingIgnore]
        public byte[] GetCargoValue()
        {
            switch (AdvCargo)
            {
                case AdvancedCargo.Default:
                    // With the default cargo mode no payload follows the timestamp packet; every
                    // other mode sends AdvCargoValue as UTF-8 bytes.
                    return new byte[0];   // No cargo if default
                default:
                    // AdvCargoValue is passed straight to the encoder, so any non-default mode
                    // needs it set.
                    return Encoding.UTF8.GetBytes(AdvCargoValue);
            }
        }

        #endregion Advanced Cargo Components


        public string ConfigurationID { get; set; }

        /// <summary>
        /// Produces one formatted line per core setting, in a fixed order, for a readable summary;
        /// packet generator and cargo options are not included.
        /// </summary>
        public string[] ToText()
        {
            List<String> config = new List<String>()
            {
                String.Format(ViewTree.PublishGroup(83545), PingTypeID),
                String.Format(ViewTree.PublishGroup(83572), TraceInterval.TotalMilliseconds.ToString(ViewTree.PublishGroup(83615))),
                String.Format(ViewTree.PublishGroup(83618), MaxHops),
                String.Format(ViewTree.PublishGroup(83643), MaxTraceCount.ToString(ViewTree.PublishGroup(83615))),
                String.Format(ViewTree.PublishGroup(83680), TimeToRun),
                String.Format(ViewTree.PublishGroup(83709), Timeout.TotalMilliseconds.ToString(ViewTree.PublishGroup(83615))),
                String.Format(ViewTree.PublishGroup(83740), InterHopDelay.TotalMilliseconds.ToString(ViewTree.PublishGroup(83615))),
                String.Format(ViewTree.PublishGroup(83783), DataFolder)
            };

            return config.ToArray();
        }

        public override void OnSerializing()
        {
            // Settings that were never accessed keep their original JSON untouched; only a
            // materialized object can hold edits that need writing back before serialization.
            if (_packetGenSettings != null)
            {
                PacketGenSettingsJSON = _packetGenSettings.SerializeAsJObject();
            }
        }

        public override void CopyFrom(SettingsBase copyFrom)
        {
            CollectorSettings from = (CollectorSettings)copyFrom;
            // Clearing the cached object forces the next PacketGenSettings read to rebuild from
            // the JSON copied below, so this instance never shares the source's settings object.
            _packetGenSettings = null;

            // Use JSON if it hasn't been deserialized yet
            if (from._packetGenSettings == null && from.PacketGenSettingsJSON != null)
            {
                // The source JSON is copied instead of assigned, so later edits to either side's
                // JSON do not reach the other.
                PacketGenSettingsJSON = JObject.FromObject(from.PacketGenSettingsJSON);
            }
            else if (from.PacketGenSettings != null)
            {
                // Serialize a new copy
                PacketGenSettingsJSON = from.PacketGenSettings.SerializeAsJObject();
            }
            else
            {
                PacketGenSettingsJSON = new JObject(); // empty
            }

            // The packet generator JSON is set before the base copy runs.
            base.CopyFrom(copyFrom);

            // Only on the first copy is TraceInterval copied as well
            if (_firstCopy)
            {
                TraceInterval = from.TraceInterval;
                _firstCopy = false;
            }
        }

    }  
}
