/*
 * Keeps client and server settings in memory, loaded from two JSON files in one directory and
 * written back whole on each save, and serves UI trait trees and templates through the
 * resource-reading delegate. EnsureDefaultSettingsCreated makes sure a default server
 * configuration sits at index 0. In Free mode it then swaps in a reduced copy of the server
 * settings and switches GetLastEffectiveMode, after which SaveServerSettings merges a few fields
 * into the file instead of overwriting it. A third file holds MagHub client settings, read lazily
 * under a lock and cached. MagHub configuration URLs are checked by CanUseMaghubUrl, then applied
 * to the cloud server settings and saved.
 */
using System;
using System.IO;
using System.Linq;
using MagHubShared;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings.Server;

namespace Seldevel.Settings {
    /// <summary>
    /// Traits holds serialized trait JSON; the layout getters here fill only Traits, so Template
    /// stays null unless a caller sets it.
    /// </summary>
    public class LayoutInfo {
        public string Traits;
        public string Template;
    }

    /// <summary>
    /// Thrown when a MagHub configuration URL can't be applied in the current cloud state.
    /// </summary>
    public class CloudConnectConfigException : CloudConnectException {
        public CloudConnectConfigException(string message) : base(message) { }
    }

    public class CloudConnectLicenseException : CloudConnectException {
        public CloudConnectLicenseException(string message) : base(message) { }
    }

    public class SettingStorage {
        public const string ENABLE_CLOUDCONNECT_BETA = "ixdarex://cloudconnect/activate";

        public static DateTime BetaEndTime = DateTime.Now;

        public static bool BetaExpired => false;

        /// <summary>
        /// Set by LoadFromDisk and the save methods; the getters hand out these same instances, so
        /// edits made through them reach disk on the next save.
        /// </summary>
        ClientSettings _clientSettings;
        ServerSettings _serverSettings;
        /// <summary>
        /// Raised with each ServerConfiguration this class builds, before it is stored or returned,
        /// so subscribers can fill it in.
        /// </summary>
        public event Action<ServerConfiguration> ServerConfigurationCreated;
        private readonly string _settingsDirectory;
        /// <summary>
        /// Reads resource text by relative path such as "ClientLayout/traits.json"; trait files are
        /// requested with true, scripts and templates with false.
        /// </summary>
        private readonly ReadResourceFileDelegate GetResourceFile;
        /// <summary>
        /// Lazily filled by GetMagHubClientSettings and replaced by SaveMagHubClientSettings; both
        /// hold the lock below while touching it or the file.
        /// </summary>
        private MagHubClientSettings _cachedMagHubSettings;
        private object _magHubSettingsSyncRoot = new object();
        /// <summary>
        /// Starts as Unknown and is changed only to Free, by EnsureDefaultSettingsCreated;
        /// SaveServerSettings reads it to choose between overwriting and merging.
        /// </summary>
        public Func<LicenseStatusMode> GetLastEffectiveMode = () => LicenseStatusMode.Unknown;

        public const string CLIENT_SETTINGS_FILE = "client_settings.json";
        public const string SERVER_SETTINGS_FILE = "server_settings.json";
        public const bool BetaBuild = false;

        /// <summary>
        /// Loads both files at once; a missing or unreadable file yields freshly initialized
        /// settings rather than an error.
        /// </summary>
        public SettingStorage(string settingsDirectory, ReadResourceFileDelegate readResourceFile) {
            _settingsDirectory = settingsDirectory;
            GetResourceFile = readResourceFile;
            LoadFromDisk();
        }

        public string SettingsFileClientPath => Path.Combine(_settingsDirectory, CLIENT_SETTINGS_FILE);
        public string SettingsFileServerPath => Path.Combine(_settingsDirectory, SERVER_SETTINGS_FILE);

        public void EnsureDefaultSettingsCreated(LicenseStatusMode effectiveMode) {
            // A new GUID matches no configuration, so the lookup below finds nothing and the else
            // branch creates and saves one.
            if (string.IsNullOrEmpty(_serverSettings.DefaultConfigID)) {
                _serverSettings.DefaultConfigID = Guid.NewGuid().ToString();
            }

            var defaultServerConfig = _serverSettings.Configurations.FirstOrDefault(c => c.ID == _serverSettings.DefaultConfigID);

            if (defaultServerConfig != null) {
                // The default is kept first because the Free-mode merge in SaveServerSettings
                // edits Configurations[0]; a save happens only when the order changes.
                if (_serverSettings.Configurations.IndexOf(defaultServerConfig) != 0) {
                    _serverSettings.Configurations.Remove(defaultServerConfig);
                    _serverSettings.Configurations.Insert(0, defaultServerConfig);
                    SaveServerSettings(_serverSettings);
                }
            }
            else {
                defaultServerConfig = new ServerConfiguration() {
                    Name = "Default",
                    ID = _serverSettings.DefaultConfigID
                };
                // Subscribers see the new configuration before it is inserted and written to disk.
                ServerConfigurationCreated?.Invoke(defaultServerConfig);
                _serverSettings.Configurations.Insert(0, defaultServerConfig);
                SaveServerSettings(_serverSettings);
            }

            // Sadfully, MEF doesn't seem to be able to propogate my licensing service properly across MEF modules.  So there
            // must be some hackery to the settings... See initial stackoverflow goodies here: https://stackoverflow.com/questions/15069069/partial-composition-of-an-imported-mef-dependency
            if (effectiveMode == LicenseStatusMode.Free) {
                // The full list was already saved above; from here the in-memory settings hold
                // only four copied fields and one fresh default configuration, and they are not
                // saved, so the other configurations remain only on disk.
                GetLastEffectiveMode = () => LicenseStatusMode.Free;
                var origSettings = _serverSettings;
                _serverSettings = new ServerSettings() {
                    LastSquadGuid = origSettings.LastSquadGuid,
                    DefaultConfigID = origSettings.DefaultConfigID,
                    CloudServerSettings = origSettings.CloudServerSettings,
                    SentinelSquadGuid = origSettings.SentinelSquadGuid
                };

                // Only Shared, ID and Name carry over; the event below lets subscribers fill the
                // rest, as for any new configuration.
                var defaultConfig = new ServerConfiguration() {
                    Shared = defaultServerConfig.Shared,
                    ID = defaultServerConfig.ID,
                    Name = defaultServerConfig.Name
                };
                ServerConfigurationCreated?.Invoke(defaultConfig);
                _serverSettings.Configurations.Add(defaultConfig);
            }

        }

        /// <summary>
        /// Returns a configuration with a fresh GUID but does not add it to the server settings;
        /// the caller must store and save it.
        /// </summary>
        public ServerConfiguration CreateServerConfiguration() {
            var retVal = new ServerConfiguration { Name = "Default", ID = Guid.NewGuid().ToString() };
            ServerConfigurationCreated?.Invoke(retVal);
            return retVal;
        }

        public ClientConfiguration GetDefaultClientConfiguration() {
            return _clientSettings.GetDefaultConfiguration();
        }

        public ClientConfiguration GetClientConfiguration(string configID) {
            return _clientSettings.GetConfiguration(configID);
        }

        /// <summary>
        /// Returns the trait tree for a resource folder, with the folder's script.js text appended
        /// to Javascripts when it is not empty.
        /// </summary>
        private MetaUI.TraitTree FetchReference(string reference) {
            var javaScript = GetResourceFile($"{reference}/script.js", false);
            MetaUI.TraitTree retVal = MetaUI.ReferenceHelper.LoadTree(GetResourceFile($"{reference}/traits.json", true));
            if(!string.IsNullOrEmpty(javaScript)) {
                retVal.Javascripts.Add(javaScript);
            }
            return retVal;
        }

        /// <summary>
        /// Joins both files with ".\n" between them; if either read fails, the whole result is an
        /// empty string rather than a partial dump.
        /// </summary>
        public string GetPersistedSettingsDump() {
            try {
                var clientSettingsJson = File.ReadAllText(SettingsFileClientPath);
                var serverSettingsJson = File.ReadAllText(SettingsFileServerPath);
                return clientSettingsJson + ".\n" + serverSettingsJson;
            }
            catch (Exception) {
                return string.Empty;
            }
        }

        public void Reload() {
            LoadFromDisk();
        }

        /// <summary>
        /// Replaces the in-memory client settings before writing, so readers see the new object
        /// even if the write throws.
        /// </summary>
        public void SaveClientSettings(ClientSettings settings) {
            _clientSettings = settings;
            SaveSettings(SettingsFileClientPath, settings);
        }

        public void SaveServerSettings(ServerSettings settings) {

            if (GetLastEffectiveMode() != LicenseStatusMode.Free) {
                // Normal behavior here, save the server settings
                _serverSettings = settings;
                SaveSettings(SettingsFileServerPath, settings);
            }
            else {
                // The sad hackery -- we need to read the latest settings, put them in to our solitary
                // instance and resave from there
                // https://stackoverflow.com/questions/15069069/partial-composition-of-an-imported-mef-dependency
                var lastSavedSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);

                // Example: the file has configurations [A, B] and settings has [X]; A.Shared
                // becomes X.Shared, the cloud settings and sentinel GUID come from settings, and B
                // stays. If either list is empty, nothing is copied and the file is rewritten as
                // loaded.
                if ((lastSavedSettings.Configurations.Count > 0) && (settings.Configurations.Count > 0)) {
                    lastSavedSettings.Configurations[0].Shared = settings.Configurations[0].Shared;
                    lastSavedSettings.CloudServerSettings = settings.CloudServerSettings;
                    lastSavedSettings.SentinelSquadGuid = settings.SentinelSquadGuid;
                }
                // The in-memory _serverSettings is not replaced on this path, so it keeps the
                // reduced Free-mode copy.
                SaveSettings(SettingsFileServerPath, lastSavedSettings);
            }
        }

        public ClientSettings GetClientSettings() {
            return _clientSettings;
        }

        /// <summary>
        /// Looks up configID, or the default ID when configID is null. An unknown non-empty ID
        /// retries once with string.Empty, which skips the default-ID lookup and takes the first
        /// configuration unless one has an empty ID. The result is null only when the list is
        /// empty.
        /// </summary>
        public ServerConfiguration GetServerConfiguration(string configID = null) {
            var retVal  = _serverSettings.Configurations.FirstOrDefault(c => c.ID == (configID ?? _serverSettings.DefaultConfigID));

            if (retVal == null) {
                if (string.IsNullOrEmpty(configID)) {
                    retVal = _serverSettings.Configurations.FirstOrDefault();
                }
                else {
                    return GetServerConfiguration(string.Empty);
                }
            }
            return retVal;
        }

        public ServerSettings GetServerSettings() {
            return _serverSettings;
        }

        /// <summary>
        /// Scripts appended by FetchReference are cleared, so only the trait tree is serialized.
        /// </summary>
        public LayoutInfo GetClientLayout(LicenseStatusMode mode) {
            LayoutInfo retVal = new LayoutInfo() ;
            var subDir = "ClientLayout";
            var metaUI = FetchReference(subDir);
            metaUI.Javascripts.Clear();
            retVal.Traits = metaUI.Serialize();
            return retVal;
        }

        public LayoutInfo GetServerLayout(string metaUIType) {
            LayoutInfo retVal = new LayoutInfo();
            MetaUI.TraitTree metaUI = MetaUI.ReferenceHelper.LoadTree(GetResourceFile($"{metaUIType}/traits.json", true));
            // Merges the tree's references before serializing, unlike GetMetaStuff, which returns
            // the raw traits file.
            MetaUI.ReferenceHelper.MergeReferences(metaUI);
            retVal.Traits = metaUI.Serialize();
            return retVal;
        }

        /// <summary>
        /// Built from the current in-memory server settings, so in Free mode it reflects the
        /// reduced copy.
        /// </summary>
        private string GetServerMetaSettings() {
            var settings = new MetaUI.MetaSettings();
            settings.Load(_serverSettings);
            return settings.Serialize(false);
        }

        public IMetaStuff GetServerMetaStuff(string metaUIType) {
            LayoutInfo layout = null;
            // The round trip through TraitTree rewrites the traits as compact JSON; with no type,
            // Traits and Template stay null but Settings is still filled.
            if (!string.IsNullOrEmpty(metaUIType)) {
                layout = GetServerLayout(metaUIType);
                var tt = JsonConvert.DeserializeObject<MetaUI.TraitTree>(layout.Traits);
                layout.Traits = JsonConvert.SerializeObject(tt, Formatting.None);
            }
            var stuff = new MetaStuff();
            if (layout != null) {
                stuff.Traits = layout.Traits;
                stuff.Template = layout.Template;
            }
            stuff.Settings = GetServerMetaSettings();
            return stuff;
        }

        /// <summary>
        /// Any missing or unparsable file gives a new T with Initialize called; parse errors are
        /// swallowed, so a corrupt file's content is replaced at the next save.
        /// </summary>
        T LoadSettings<T>(string fileName) where T : SettingsBase, new() {
            if (File.Exists(fileName)) {
                try {
                    return SettingsBase.Deserialize<T>(File.ReadAllText(fileName));
                }
                catch {}
            }

            var settings = new T();
            settings.Initialize();
            return settings;
        }

        void SaveSettings(string fileName, SettingsBase source) {
            File.WriteAllText(fileName, source.Serialize());
        }

        public void LoadFromDisk() {
            // Replaces both in-memory objects, so references taken earlier from the getters go
            // stale; the cleanup below changes memory only until the next save writes it.
            _clientSettings = LoadSettings<ClientSettings>(SettingsFileClientPath);
            _serverSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);

            // Configurations added from outside the UI can end up with empty IDs; as a quick hotfix
            // those configurations are removed, and configurations without a name are named "Default".
            _serverSettings.Configurations = _serverSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList();
            _serverSettings.Configurations.ForEach(c => c.Name = string.IsNullOrWhiteSpace(c.Name) ? "Default" : c.Name);

            _clientSettings.Configurations = _clientSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList();
            _clientSettings.Configurations.ForEach(c => c.Name = string.IsNullOrWhiteSpace(c.Name) ? "Default" : c.Name);
          
        }

        public IBaseConfiguration[] GetServerConfigurations() {
            // The array is new, but the configuration objects in it are the live ones.
            return _serverSettings.Configurations.ToArray();
        }

        public string GetAlertSettings() {
            return string.Empty;
        }

        public IMetaStuff GetMetaStuff(string resource) {
            return new MetaStuff {
                // Our traits are resolved on the client
                Traits = GetResourceFile($"{resource}/traits.json", true),
                Template = GetResourceFile($"{resource}/template.html", false)
            };
        }

        public MagHubClientSettings GetMagHubClientSettings() {
            lock (_magHubSettingsSyncRoot) {
                // The first call reads the file; a missing or unreadable file yields empty
                // settings that stay cached, so the file is not read again until a save replaces
                // the cache.
                if (_cachedMagHubSettings == null) {
                    try {
                        if (File.Exists(MagHubSettingsFilePath))
                            _cachedMagHubSettings = JsonConvert.DeserializeObject<MagHubClientSettings>(File.ReadAllText(MagHubSettingsFilePath));
                    }
                    catch {}
                    _cachedMagHubSettings = _cachedMagHubSettings ?? new MagHubClientSettings();
                }
                return _cachedMagHubSettings;
            }
        }

        private string MagHubSettingsFilePath => Path.Combine(_settingsDirectory, "MagHubClientSettings.json");

        public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings) {
            lock (_magHubSettingsSyncRoot) {
                var serializedSettings = JsonConvert.SerializeObject(settings, Formatting.Indented);
                File.WriteAllText(MagHubSettingsFilePath, serializedSettings);
                // The caller's instance itself becomes the cache, so later changes to it show up
                // in GetMagHubClientSettings without a save.
                _cachedMagHubSettings = settings;
                return this._cachedMagHubSettings;
            }
        }

        /// <summary>
        /// Clears the MagHub URLs and client flags in the server cloud settings, not in the MagHub
        /// client file. The edit is made in place on the in-memory settings and saved through
        /// SaveServerSettings, so in Free mode it is merged. Any exception becomes the failure
        /// message.
        /// </summary>
        public string ClearMaghubClientSettings() {
            try {
                var serverSettings = _serverSettings;

                serverSettings.CloudServerSettings.MagnetoConfigProtocolUrl = "";
                serverSettings.CloudServerSettings.SentinelConfigProtocolUrl = "";
                serverSettings.CloudServerSettings.IsMagnetoClient = false;
                serverSettings.CloudServerSettings.IsSentinelClient = false;

                SaveServerSettings(serverSettings);
                return "Settings Reset";
            }

            catch (Exception) {
                return "There was an issue resetting.";
            }
        }

        public void UseMagHubConfigUrl(string configUrl) {
            MagHubConfigUrl configUri;
            // An unparsable URL throws ArgumentException; CanUseMaghubUrl throws
            // CloudConnectConfigException for a URL that can't be used in the current state.
            if (!MagHubConfigUrl.TryParse(configUrl, out configUri)) {
                throw new ArgumentException($"{configUrl} is not a valid configuration dashboard URL.");
            }
            if (!CanUseMaghubUrl(configUri)) {
                return;
            }

            var serverSettings = GetServerSettings();
            var cloudSettings = serverSettings.CloudServerSettings;

            // Magneto also needs the CloudConnect beta enabled; any mode other than Magneto or
            // Sentinel throws before anything is saved.
            switch (configUri.Mode) {
                case MagHubConfigMode.Magneto:
                    if (!cloudSettings.IsCloudConnectBetaEnabled()) {
                        throw new CloudConnectConfigException("Config scripts are currently not supported. We plan on adding this feature very soon!");
                    }
                    cloudSettings.IsMagnetoClient = true;
                    cloudSettings.MagnetoConfigProtocolUrl = configUrl;
                    break;
                case MagHubConfigMode.Sentinel:
                    cloudSettings.IsSentinelClient = true;
                    cloudSettings.SentinelConfigProtocolUrl = configUrl;
                    break;
                default:
                    throw new CloudConnectConfigException($"{configUri.Mode} is not yet supported.");
            }

            // The cloud settings were edited on the in-memory object above, so this save persists
            // them.
            SaveServerSettings(serverSettings);
        }

        /// <summary>
        /// Returns true only when neither IsMagnetoClient nor IsSentinelClient is set; with either
        /// set, every branch throws a CloudConnectConfigException whose message depends on the URL
        /// mode.
        /// </summary>
        private bool CanUseMaghubUrl(MagHubConfigUrl url) {
            var cloudSettings = GetServerSettings().CloudServerSettings;

            try {
                if (cloudSettings.IsMagnetoClient) {
                    if (url.Mode == MagHubConfigMode.Unmonitor || url.Mode == MagHubConfigMode.Sentinel) {
                        throw new CloudConnectConfigException($"{url.Mode} configuration URLs can't be used while connected to {MagHubConfigMode.Magneto}.");
                    }
                    else {
                        throw new CloudConnectConfigException($"{url.Mode} configuration URLs are not yet supported.");
                    }
                }
                else if (cloudSettings.IsSentinelClient) {
                    if (cloudSettings.SentinelConfigProtocolUrl == url.ToString()) {
                        throw new CloudConnectConfigException($"{url.Mode} has already been imported from this URL.");
                    }
                    else if (url.Mode == MagHubConfigMode.Unmonitor || url.Mode == MagHubConfigMode.Sentinel) {
                        throw new CloudConnectConfigException($"{url.Mode} configuration URLs you can only use one instance on and {MagHubConfigMode.Sentinel} configuration URL.");
                    }
                    else if (url.Mode == MagHubConfigMode.Magneto) {
                        throw new CloudConnectConfigException($"{url.Mode} configuration URLs are currently not supported.");
                    }
                    else {
                        throw new CloudConnectConfigException($"{url.Mode} configuration URLs are not yet supported.");
                    }
                }
                return true;
            }
            catch(Exception ex) {
                throw ex;
            }
        }

    }
}
