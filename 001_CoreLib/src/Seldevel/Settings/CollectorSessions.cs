using System;
using System.Collections.Generic;
using Seldevel.Controller;
using MetaUI;
using Seldevel.Common;
using System.Linq;
using Remoting;
using CoreLib;
namespace Seldevel.Settings
{
    public class ClientSettings : SettingsBase
    {
        public ClientSettings()
        {
            Configurations = new List<ClientConfiguration>();
            General = new GeneralSettings();
            Internet = new InternetSettings();

        }
        [Setting]
        public GeneralSettings General { get; set; }

        [Setting]
        public InternetSettings Internet { get; set; }

        [Setting]
        public List<ClientConfiguration> Configurations { get; set; }

        /// <summary>
        /// Keeps at least one client configuration, because GetDefaultConfiguration returns the
        /// first entry.
        /// </summary>
        public override void Initialize()
        {
            if (Configurations.Count == 0)
            {
                var defaultConfig = new ClientConfiguration(new SharedConfiguration());
                defaultConfig.Name = ViewTree.PublishGroup(7682);
                defaultConfig.ID = Guid.NewGuid().ToString();
                Configurations.Add(defaultConfig);
            }
        }

        public ClientConfiguration GetDefaultConfiguration()
        {
            return Configurations.FirstOrDefault();
        }

        /// <summary>
        /// Falls back to the first configuration when the ID is null, empty or unknown. The result
        /// is null only when the list is empty.
        /// </summary>
        public ClientConfiguration GetConfiguration(string configID)
        {
            if (!string.IsNullOrEmpty(configID))
            {
                // The ID match is case-sensitive. A configuration whose ID is null throws here.
                var ret = Configurations.FirstOrDefault(c => c.ID.Equals(configID));

                if (ret == null)
                    return GetDefaultConfiguration();
                else
                    return ret;
            }
            else
                return GetDefaultConfiguration();
        }
    }

    public class WorkStationSettings : ClientSettings
    {
        public WorkStationSettings()
        {
        }

        public bool LaunchOnStartup { get; set; }
        public DateTime HideMaintReminderTill { get; set; }
    }

    public class WindowsSettings : WorkStationSettings
    {
        public WindowsSettings()
        {
        }

        public bool MinimizeToTray { get; set; }
    }

    public class MacSettings : WorkStationSettings
    {
        public MacSettings()
        {
        }

        public bool DoSomeCoolMacThing { get; set; }
    }

    public class DisplaySettings : SettingsBase
    {
        public event DisplaySettingsChangedHandler Changed;

        /// <summary>
        /// Only the first CopyFrom takes FocusPeriod, which is marked CanCopy = false. Later copies
        /// leave this instance's focus period unchanged.
        /// </summary>
        private bool _firstCopy = true;

        public DisplaySettings(BaseConfiguration BaseSettings)
        {
            BaseConfiguration = BaseSettings;
            TargetNames = new List<string>();
        }

        [MetaSettingIgnore]
        public BaseConfiguration BaseConfiguration { get; set; }

        [Setting(true)]
        public bool DrawLineToShowMinMaxRange { get; set; }

        [Setting(false)]
        public bool ShowRouteGraph { get; set; }

        [Setting(50)]
        public int RouteGraphHeight { get; set; }

        [Setting(90)]
        public int RouteHideHeight { get; set; }

        [Setting(true)]
        public bool ShowJitterGraphs { get; set; }

        [Setting(30)]
        public int JitterGraphHeight { get; set; }

        [Setting(90)]
        public int JitterHideHeight { get; set; }

        [Setting(60)]
        public int ScaleJitterMS { get; set; }

        [Setting(35)]
        public int JitterGraphTargetLine { get; set; }

        [Setting(-2)]
        public int ScaleSampleTimesMS { get; set; }

        [Setting(true)]
        public bool ShowLatencyLines { get; set; }

        [Setting(true)]
        public bool ShowLatencyRanges { get; set; }

        [Setting(typeof(System.TimeSpan), "0:00:10:00.0")]
        public System.TimeSpan GraphPeriod { get; set; }

        [Setting(typeof(System.TimeSpan), "0:00:01:00.0", CanCopy = false)]
        public System.TimeSpan FocusPeriod { get; set; }

        [Setting(true)]
        public bool GraphPacketLoss { get; set; }

        [Setting(30)]
        public int LostPacketPc { get; set; }

        public static DisplaySettings GetDefaults()
        {
            return new DisplaySettings(new BaseConfiguration());
        }

        /// <summary>
        /// Not stored with the display settings. It reads and writes the shared configuration, so
        /// every display that shares it sees the change.
        /// </summary>
        [MetaSettingIgnore]
        public int LatencyLevelWarn
        {
            get
            {
                return BaseConfiguration.Shared.LatencyLevelWarn;
            }
            set
            {
                BaseConfiguration.Shared.LatencyLevelWarn = value;
            }
        }

        [MetaSettingIgnore]
        public int LatencyLevelCritical
        {
            get
            {
                return BaseConfiguration.Shared.LatencyLevelCritical;
            }
            set
            {
                BaseConfiguration.Shared.LatencyLevelCritical = value;
            }
        }

        public List<string> TargetNames { get; set; }

        public void BroadcastChange()
        {
            if (Changed != null)
                Changed(this);
        }

        /// <summary>
        /// The copy has to be a DisplaySettings. On the first copy, any other type fails on the
        /// cast. On later copies, it sets BaseConfiguration to null.
        /// </summary>
        public override void CopyFrom(SettingsBase copyFrom)
        {
            base.CopyFrom(copyFrom);
            if (_firstCopy)
            {
                var copyFromDisplay = copyFrom as DisplaySettings;
                FocusPeriod = copyFromDisplay.FocusPeriod;
                _firstCopy = false;
            }
            // Adopts the source's BaseConfiguration object itself, not a copy, so the latency
            // levels read through it afterwards come from the source's shared settings.
            this.BaseConfiguration = (copyFrom as DisplaySettings)?.BaseConfiguration;
            // Listeners are notified after every copy, even when nothing changed.
            BroadcastChange();
        }
    }

    public class GeneralSettings : SettingsBase
    {
        public event GeneralSettingsChangedHandler Changed;

        public GeneralSettings()
        {
        }

        public static GeneralSettings GetDefaults()
        {
            return new GeneralSettings();
        }

        public void BroadcastChange()
        {
            if (Changed != null)
                Changed(this);
        }

        public override void CopyFrom(SettingsBase copyFrom)
        {
            base.CopyFrom(copyFrom);
            BroadcastChange();
        }

        [Setting(true)]
        public bool ShowHelperTips { get; set; }

        [Setting(5)]
        public int ShowWelcomeScreen { get; set; }

        [Setting]
        public bool IconInToolTray { get; set; }

        [Setting]
        public bool LoadLastSessionOnOpen { get; set; }

        [Setting(true)]
        public bool ShowRoundTripTimeRow { get; set; }

        [Setting]
        public bool MinimizeWhenWindowClosed { get; set; }

        [Setting]
        public bool IncludeSettingsNameInTargetDesc { get; set; }

        [Setting]
        public bool AutoShowFinalDestOnDefaultSummary { get; set; }

        [Setting]
        public bool AutoShowTimelineGraphsForTargetsOnSummary { get; set; }

        [Setting(DefaultValue = false)]
        public bool ForceRunAsService { get; set; }

        [Setting(DefaultValue = false)]
        public bool ConnectionTesting { get; set; }

        [Setting(DefaultValue = null)]
        public DateTime HideMaintReminderTill { get; set; }

        [Setting(DefaultValue = 70)]
        public int TimeGraphHeight { get; set; }
    }

    public class InternetSettings : SettingsBase
    {
        public InternetSettings()
        {
        }

        [Setting]
        public string WhoisServerStdLookups { get; set; }

        [Setting]
        public string WhoisServerIPBlockLookups { get; set; }

        [Setting]
        public bool CheckForUpdatesAutomatically { get; set; }

        [Setting]
        public string ProxyServer { get; set; }

        [Setting]
        public int ProxyServerPort { get; set; }

        [Setting]
        public string ProxyUsername { get; set; }

        [Setting]
        public string ProxyPassword { get; set; }
    }

    public class WindowsClientSettings : ClientSettings
    {
        public WindowsClientSettings()
        {
        }
    }

    public class WindowsDisplaySettings : DisplaySettings
    {
        public WindowsDisplaySettings(BaseConfiguration baseSettings) : base(baseSettings)
        {
        }
    }

    [ConstructClass(ConstructType.Default)]
    public class BaseConfiguration : SettingsBase, IBaseConfiguration
    {
        public BaseConfiguration()
        {
        }

        [Setting("Default Settings")]
        public string Name { get; set; }

        [Setting]
        public string ID { get; set; }

        protected SharedConfiguration _shared;

        /// <summary>
        /// Never returns null. Setting null or a non-SharedConfiguration value replaces it with a
        /// fresh SharedConfiguration with default values.
        /// </summary>
        public virtual ISharedSettings Shared
        {
            get
            {
                return _shared ?? (_shared = new SharedConfiguration());
            }
            set
            {
                _shared = value as SharedConfiguration;
                if (_shared == null)
                {
                    _shared = new SharedConfiguration();
                }
            }
        }
    }

    [ConstructClass(ConstructType.Configuration)]
    public class SharedConfiguration : SettingsBase, ISharedSettings
    {
        public SharedConfiguration()
        {
        }

        [Setting]
        public string Description { get; set; }

        [Setting(100)]
        public int LatencyLevelWarn { get; set; }

        [Setting(200)]
        public int LatencyLevelCritical { get; set; }
    }

    public class ClientConfiguration : BaseConfiguration
    {
        public ClientConfiguration() : this(new SharedConfiguration())
        {
        }

        /// <summary>
        /// The shared object passed in is kept as is. DisplaySettings is handed this configuration,
        /// so its latency levels follow this configuration's shared settings.
        /// </summary>
        public ClientConfiguration(SharedConfiguration shared)
        {
            _shared = shared;
            DisplaySettings = new DisplaySettings(this);
        }

        [Setting]
        public DisplaySettings DisplaySettings { get; set; }
    }

    [ConstructClass(ConstructType.Server)]
    public class ServerConfiguration : BaseConfiguration
    {
        public ServerConfiguration()
        {
            Engine = new CollectorSettings();

            _shared = new SharedConfiguration();
        }

        [Setting]
        public CollectorSettings Engine { get; set; }

        /// <summary>
        /// Overridden only to put the Setting attribute on Shared, so the server's shared settings
        /// are stored with the server configuration.
        /// </summary>
        [Setting]
        public override ISharedSettings Shared
        {
            get
            {
                return base.Shared;
            }
            set
            {
                base.Shared = value;
            }
        }
    }

    [ConstructClass(ConstructType.Configuration)]
    public class MetaStuff : IMetaStuff
    {
        public MetaStuff()
        {
        }

        public string Traits { get; set; }
        public string Reference { get; set; }
        public string Settings { get; set; }
        public string Template { get; set; }
    }

    public class ServerSettings : SettingsBase
    {
        public ServerSettings()
        {
            Configurations = new List<ServerConfiguration>();
            WebServerSettings = new Settings.Server.WebServerSettings();
            EmailSettings = new Settings.Server.EmailSettings();
            AdHocSettings = new Settings.Server.AdHocSettings();
            DynamicDnsSettings = new Settings.Server.DynamicDnsSettings();
            CloudServerSettings = new Settings.Server.CloudServerSettings();
        }

        [Setting]
        public string DefaultConfigID { get; set; }

        [Setting]
        public string LastSquadGuid { get; set; }

        [Setting]
        public string SentinelSquadGuid { get; set; }

        [Setting(false)]
        public bool DisableOpenLastSquad { get; set; }

        [Setting]
        public string DatabaseFolder { get; set; }

        [Setting]
        public List<ServerConfiguration> Configurations { get; set; }

        [Setting]
        public Settings.Server.WebServerSettings WebServerSettings { get; set; }

        [Setting]
        public Settings.Server.EmailSettings EmailSettings { get; set; }

        [Setting]
        public Settings.Server.AdHocSettings AdHocSettings { get; set; }

        [Setting]
        public Settings.Server.DynamicDnsSettings DynamicDnsSettings { get; set; }

        [Setting]
        public Settings.Server.CloudServerSettings CloudServerSettings { get; set; }


        [Setting(DefaultValue = 1)]
        public int FlexStoragePeriod { get; set; }

        [Setting(DefaultValue = false)]
        public bool AutoPurge { get; set; }

        [Setting(DefaultValue = 1)]
        public int AutoPurgePeriod { get; set; }

        [Setting(DefaultValue = 12)]
        public int NumberOfPeriodsToKeep { get; set; }

        [Setting(DefaultValue = false)]
        public bool FlexMigrationEnabled { get; set; }

        public override void Initialize()
        {
        }
    }

    public class WindowsServerSettings : ServerSettings
    {
        public WindowsServerSettings()
        {

        }

    }
}
