/*
 * Edits client and server configurations as one combined MetaSettings tree, next to a TraitTree
 * layout. Load reads the layout for the license mode and the stored client settings, then fetches
 * the ping server's configuration metadata, merges its traits and aligns client configurations
 * with it by ID. It then builds the combined tree. Move, create, clone and remove act on the
 * client list and the server list through the shared ID, so both lists stay parallel. Save writes
 * the tree back, copies names and shared data into the server entries, and persists both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;
using MetaUI;
using Newtonsoft.Json;
using Seldevel.Settings;
using Seldevel.Controller;
using System.Security;
using Newtonsoft.Json.Converters;
using Seldevel.Licensing;

namespace Seldevel.ViewModel
{
    public class SettingsViewModel
    {
        public string PingTypeTemplate;

        /// <summary>
        /// This is the layout tree. The Settings setter hands the current MetaSettings to it, and
        /// MergeLayouts appends to or replaces its root children.
        /// </summary>
        public TraitTree TraitTree;
        private MetaSettings _metaSettings;
        private SettingStorage _storage;
        /// <summary>
        /// GetPingType accepts null here, but SetInitialPingType and SetPingType dereference it, so
        /// it must be set before they run.
        /// </summary>
        private MetaSetting _currentConfigMeta;

        /// <summary>
        /// Client configurations with no matching server entry are kept here by
        /// PrepareClientConfigurations and appended back on Save, so they are still persisted.
        /// </summary>
        private List<ClientConfiguration> _hiddenClientConfigs = new List<ClientConfiguration>();

        private ClientSettings _clientSettings;
        private IPingServer _pingServer;
        private readonly Func<ILicense> _currentLicenseGetter;

        public SettingsViewModel(Func<ILicense> currentLicenseGetter, IPingServer pingServer, SettingStorage storage)
        {
            _storage = storage;
            _pingServer = pingServer;
            _currentLicenseGetter = currentLicenseGetter;
        }

        public MetaSetting CurrentConfigMeta
        {
            get { return _currentConfigMeta; }
            set { _currentConfigMeta = value; }
        }

        public event Action<string> PingTypeChanged;
        public event Action OnReloadPageNeeded;

        public MetaSettings Settings
        {
            get { return _metaSettings; }
            // Assigning also updates TraitTree.Settings when a tree exists. Load relies on this by
            // deserializing the layout before MergeSettings assigns here.
            set
            {
                _metaSettings = value;
                if (this.TraitTree != null)
                {
                    TraitTree.Settings = this.Settings;
                }
            }
        }

        /// <summary>
        /// An incoming root child matches an existing one only when Name, SettingPath, Type and
        /// DisplayName all agree. The match is removed and the incoming trait is appended, so
        /// replaced traits move to the end: existing [A,B,C] merged with incoming [B',D] gives
        /// [A,C,B',D].
        /// </summary>
        public void MergeLayouts(TraitTree incomingTree)
        {
            if (incomingTree == null || incomingTree.Root == null || incomingTree.Root.Children == null)
            {
                return;
            }

            if (this.TraitTree == null || this.TraitTree.Root == null || this.TraitTree.Root.Children == null)
            {
                return;
            }

            foreach (Trait t in incomingTree.Root.Children)
            {
                Trait existingTrait = null;
                foreach (var user in this.TraitTree.Root.Children)
                {
                    if (user.Name == t.Name &&
                        user.SettingPath == t.SettingPath &&
                        user.Type == t.Type &&
                        user.DisplayName == t.DisplayName)
                    {
                        existingTrait = user;
                        break;
                    }
                }

                if (existingTrait != null)
                {
                    bool removed = this.TraitTree.Root.Children.Remove(existingTrait);
                    existingTrait = null;
                }

                this.TraitTree.Root.AddChild(t);
            }
        }

        /// <summary>
        /// The alias set in Load makes ClientConfigurations resolve to the server's Configurations
        /// node, and _clientSettings must already be loaded.
        /// </summary>
        public void PrepareClientConfigurations(MetaSettings serverSettings)
        {
            var serverConfigurations = serverSettings.GetSetting("ClientConfigurations");

            List<MetaSetting> pendingConfigurations = new List<MetaSetting>();
            // Pro mode, or a server list of zero or one entries, keeps all server configurations.
            // Otherwise only the first is kept, so three entries without pro mode leave one
            // pending.
            if (this._currentLicenseGetter().IsProMode() || serverConfigurations.Children.Count < 2)
            {
                pendingConfigurations.AddRange(serverConfigurations.Children);
            }
            else
            {
                var configuration = serverConfigurations.Children.First();
                pendingConfigurations.Add(configuration);
            }

            var existingConfigs = new List<ClientConfiguration>();
            existingConfigs.AddRange(this._clientSettings.Configurations);

            this._clientSettings.Configurations.Clear();

            // A client config is kept when a pending server entry has the same ID, and that entry
            // leaves pending so it is not rebuilt below. Unmatched client configs go to the hidden
            // list.
            foreach (var defaultSetting in existingConfigs)
            {
                bool bFound = false;
                foreach (var serverSetting in pendingConfigurations)
                {
                    var idSetting = serverSetting.GetSetting("ID");
                    if (idSetting != null)
                    {
                        if (idSetting.GetValue<string>() == defaultSetting.ID)
                        {
                            this._clientSettings.Configurations.Add(defaultSetting);
                            // The break right after this removal ends the enumeration that the
                            // removal would otherwise invalidate.
                            bool removed = pendingConfigurations.Remove(serverSetting);
                            bFound = true;
                            break;
                        }
                    }
                }
                if (!bFound)
                {
                    _hiddenClientConfigs.Add(defaultSetting);
                }
            }

            foreach (var pendingConfig in pendingConfigurations)
            {
                var idSetting = pendingConfig.GetSetting("ID");
                var sharedSetting = new SharedConfiguration();
                pendingConfig.GetSetting("Shared").Save(sharedSetting);
                var clientConfig = new ClientConfiguration(sharedSetting);
                clientConfig.ID = idSetting.GetValue<string>();
                clientConfig.Name = pendingConfig.GetSetting("Name").GetValue<string>();
                if (string.IsNullOrWhiteSpace(clientConfig.Name))
                {
                    clientConfig.Name = "Default Configuration";
                }
                clientConfig.DisplaySettings = new DisplaySettings(clientConfig);
                this._clientSettings.Configurations.Add(clientConfig);
            }

        }

        /// <summary>
        /// Client settings are reflected into a fresh tree, and its root and the server root, if
        /// any, become children of one combined root. The aliases let other methods use the short
        /// names ClientConfigurations and ServerConfigurations.
        /// </summary>
        public void MergeSettings(MetaSettings serverSettings)
        {
            MetaSettings clientSettingsMeta = new MetaSettings();
            clientSettingsMeta.Load(this._clientSettings);

            var settings = new MetaSettings();
            settings.Aliases["ClientConfigurations"] = "ClientSettings.Configurations";
            settings.Aliases["ServerConfigurations"] = "ServerSettings.Configurations";
            settings.Root.AddChild(clientSettingsMeta.Root);
            if (serverSettings != null)
            {
                settings.Root.AddChild(serverSettings.Root);
            }

            this.Settings = settings;
        }

        public bool CanMoveConfigUp(MetaSetting clientSettings)
        {
            // IndexOf gives -1 for a node not in the list, so an unknown node cannot move up.
            return this.Settings["ClientConfigurations"].Children.IndexOf(clientSettings) > 0;
        }

        public bool CanMoveConfigDown(MetaSetting clientSettings)
        {
            return this.Settings["ClientConfigurations"].Children.IndexOf(clientSettings) < this.Settings["ClientConfigurations"].Children.Count - 1;
        }

        public bool CanRemoveConfig(MetaSetting ClientSetting)
        {
            // The result depends only on the list size, not on the node passed in, so the last
            // client configuration cannot be removed.
            var root = this.Settings.GetSetting("ClientConfigurations");
            return root.Children.Count > 1;
        }

        /// <summary>
        /// The same shift is applied to the client entry and the server entry with this ID, which
        /// keeps both lists in the same order. An entry missing from either list is skipped.
        /// </summary>
        public void MoveConfigUp(string configId)
        {
            var config = SearchConfigForID("ClientConfigurations", configId);
            if (config != null)
            {
                var parent = config.Parent;
                var index = parent.Children.IndexOf(config);
                if (index > 0)
                {
                    // Removing first leaves earlier positions unchanged, so inserting at index - 1
                    // swaps the node with its predecessor: moving C in [A,B,C] gives [A,C,B].
                    parent.Children.Remove(config);
                    parent.Children.Insert(index - 1, config);
                }
            }

            config = SearchConfigForID("ServerConfigurations", configId);
            if (config != null)
            {
                var parent = config.Parent;
                var index = parent.Children.IndexOf(config);
                if (index > 0)
                {
                    bool removed = parent.Children.Remove(config);
                    parent.Children.Insert(index - 1, config);
                }
            }
        }

        public void MoveConfigDown(string configId)
        {
            var config = SearchConfigForID("ClientConfigurations", configId);
            if (config != null)
            {
                var parent = config.Parent;
                var index = parent.Children.IndexOf(config);
                if (index >= 0 && index < parent.Children.Count - 1)
                {
                    // After the removal the next node shifts into index, so inserting at index + 1
                    // places the moved node just after it: moving A in [A,B,C] gives [B,A,C].
                    bool removed = parent.Children.Remove(config);
                    parent.Children.Insert(index + 1, config);
                }
            }

            config = SearchConfigForID("ServerConfigurations", configId);
            if (config != null)
            {
                var parent = config.Parent;
                var index = parent.Children.IndexOf(config);
                if (index >= 0 && index < parent.Children.Count - 1)
                {
                    bool removed = parent.Children.Remove(config);
                    parent.Children.Insert(index + 1, config);
                }
            }
        }

        /// <summary>
        /// Returns the first child at path whose ID equals matchId, or null when the path has no
        /// node or children or nothing matches.
        /// </summary>
        public MetaSetting SearchConfigForID(string path, string matchId)
        {
            var configs = this.Settings[path];
            if (configs != null && configs.Children != null)
            {
                foreach (var config in configs.Children)
                {
                    var userConfig = config;
                    if (userConfig["ID"]?.ValueStr == matchId)
                    {
                        return userConfig;
                    }
                }
            }
            return null;
        }

        public void RemoveConfigID(string ConfigID)
        {
            var clientConfigurations = this.Settings["ClientConfigurations"];
            for (int i = 0; i < clientConfigurations.Children.Count(); i++)
            {
                if (clientConfigurations.Children[i]["ID"].ValueStr == ConfigID)
                {
                    clientConfigurations.Children.RemoveAt(i);
                    break;
                }
            }

            var serverConfigurations = this.Settings["ServerConfigurations"];
            // With no server list the lifted comparison against a null count is false, so the loop
            // is skipped.
            for (int i = 0; i < serverConfigurations?.Children.Count(); i++)
            {
                if (serverConfigurations.Children[i]["ID"].ValueStr == ConfigID)
                {
                    serverConfigurations.Children.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// The client and server entries share one new GUID, kept in the server entry's "ID"
        /// setting.
        /// </summary>
        public string CreateNewConfig()
        {
            // The client entry starts from an empty SharedConfiguration, and its reflected
            // MetaSettings root is attached to the client list.
            var clientConfiguration = new ClientConfiguration(new SharedConfiguration());
            clientConfiguration.ID = Guid.NewGuid().ToString();
            clientConfiguration.Name = "New Configuration";

            var clientConfigurationSettings = new MetaSettings(clientConfiguration);
            this.Settings.GetSetting("ClientConfigurations").AddChild(clientConfigurationSettings.Root);

            // The server entry is a template from the ping server. It is added only when a server
            // list exists, but the ID is returned either way.
            var serverConfiguration = this._pingServer.GetNewServerConfig();
            var configIDSetting = serverConfiguration.GetSetting("ID");
            configIDSetting.SetValue(clientConfiguration.ID);

            this.Settings.GetSetting("ServerConfigurations")?.AddChild(serverConfiguration.Root);

            return clientConfiguration.ID;
        }

        /// <summary>
        /// Both copies share one new GUID, are appended at the end of their lists and are named
        /// after the client entry plus " Copy". The client copy is already attached by the time the
        /// server lookup can throw.
        /// </summary>
        public string CloneConfigID(string cloneID)
        {
            string newID = Guid.NewGuid().ToString();

            var config = SearchConfigForID("ClientConfigurations", cloneID);
            if (config == null)
            {
                throw new Exception(@"Cannot clone ID " + cloneID + @": it does not exist");
            }
            var newConfig = config.Copy(new MetaSetting(), false);
            newConfig["ID"].SetValue(newID);
            newConfig["Name"].SetValue(config["Name"].ValueStr + @" Copy");
            config.Parent.AddChild(newConfig);


            var serverConfig = SearchConfigForID("ServerConfigurations", cloneID);
            if (serverConfig == null)
            {
                throw new Exception(@"Cannot clone ID " + cloneID + @": it does not exist");
            }
            var newServerConfig = serverConfig.Copy(new MetaSetting(), false);
            newServerConfig["ID"].SetValue(newID);
            newServerConfig["Name"].SetValue(config["Name"].ValueStr + @" Copy");
            serverConfig.Parent.AddChild(newServerConfig);

            return newID;
        }

        /// <summary>
        /// The layout is deserialized before MergeSettings so the Settings setter can hand it the
        /// new tree. Server data is merged only when traits and settings are both returned.
        /// </summary>
        public void Load()
        {
            var license = this._currentLicenseGetter();
            var clientTraits = this._storage.GetClientLayout(license.EffectiveMode);
            this.TraitTree = JsonConvert.DeserializeObject<TraitTree>(clientTraits.Traits);
            

            this._clientSettings = _storage.GetClientSettings();

            MetaSettings serverSettings = null;
            var metaThings = this._pingServer.GetSettingMetaUI("ServerConfigurations");

            if (metaThings != null && metaThings.Traits != null && metaThings.Settings != null)
            {
                serverSettings = MetaSettings.Deserialize(metaThings.Settings);
                serverSettings.Aliases["ClientConfigurations"] = "Configurations";
                serverSettings.Init();

                var serverTraits = JsonConvert.DeserializeObject<TraitTree>(metaThings.Traits);
                this.MergeLayouts(serverTraits);
                this.PrepareClientConfigurations(serverSettings);
            }

            this.MergeSettings(serverSettings);
        }

        public string GetPingType()
        {
            if (this._currentConfigMeta != null)
            {
                var packetTypes = this._currentConfigMeta["Engine"];
                if (packetTypes != null)
                {
                    return packetTypes["PingTypeID"].ValueStr;
                }
            }
            return "";
        }

        /// <summary>
        /// Applies the current configuration's stored ping type, and does nothing if it is empty.
        /// Existing packet settings are reset only when PacketGenSettings has no children yet.
        /// </summary>
        public void SetInitialPingType()
        {
            var packetTypes = this._currentConfigMeta["Engine"];
            var pingType = packetTypes["PingTypeID"];
            var pingTypeSettings = packetTypes["PacketGenSettings"];

            if (!string.IsNullOrEmpty(pingType.ValueStr))
            {
                bool resetPing = pingTypeSettings.Children == null || pingTypeSettings.Children.Count <= 0;
                this.SetPingType(pingType.ValueStr, resetPing);
            }
        }

        /// <summary>
        /// Null metadata leaves the layout, the settings and the template untouched and raises no
        /// event. PingTypeChanged fires only after the traits, the settings and the template are
        /// all updated.
        /// </summary>
        public void SetPingType(string pingTypeName, bool reset = true)
        {
            var typeSettings = this._pingServer.GetPacketTypeMeta(pingTypeName);
            if (typeSettings == null)
            {
                return;
            }

            var pingTraits = JsonConvert.DeserializeObject<TraitTree>(typeSettings.Traits);
            MergeLayouts(pingTraits);

            MetaSettings newSettings = null;
            newSettings = MetaSettings.Deserialize(typeSettings.Settings);

            // Renamed so it takes the place of the engine's packet settings, which a save writes
            // into the configuration's PacketGenSettingsJSON.
            newSettings.Root.Name = "PacketGenSettings";

            this._currentConfigMeta["Engine"].AddWithChildren(newSettings.Root, reset);

            this.PingTypeTemplate = typeSettings.Template;
            PingTypeChanged?.Invoke(pingTypeName);
        }

        /// <summary>
        /// Persists only when a server list exists. Without one, the client settings object changes
        /// in memory only.
        /// </summary>
        public void Save()
        {
            this.Settings["ClientSettings"].Save(this._clientSettings);
            // Hidden configurations are appended after the tree is written back, so they survive
            // the save without ever appearing in the editable list.
            this._clientSettings.Configurations.AddRange(_hiddenClientConfigs);
            var serverConfigs = this.Settings.GetSetting("ServerConfigurations");
            if (serverConfigs != null)
            {
                var clientConfigs = this.Settings["ServerConfigurations"];
                if (clientConfigs != null && clientConfigs.Children != null)
                {
                    for (int i = 0; i < clientConfigs.Children.Count; i++)
                    {
                        var config = clientConfigs.Children[i];
                        // Each server entry takes the name and shared data of the client
                        // configuration with the same ID. An empty client name leaves the server
                        // name as it is.
                        var clientConfig = this._clientSettings.Configurations.FirstOrDefault(c => c.ID == config["ID"].ValueStr);
                        if (clientConfig != null)
                        {
                            if (!string.IsNullOrEmpty(clientConfig.Name))
                            {
                                config["Name"].SetValue(clientConfig.Name);
                            }
                            config["Shared"].Save(clientConfig.Shared);
                        }
                    }
                }
                _storage.SaveClientSettings(_clientSettings);
                MetaSettings saveSettings = new MetaSettings();
                saveSettings.Root = serverConfigs;
                _pingServer.SaveMetaSettings(saveSettings);
            }
        }

        /// <summary>
        /// Only raises OnReloadPageNeeded, and does nothing when there are no subscribers.
        /// </summary>
        public void ReloadPage()
        {
            OnReloadPageNeeded?.Invoke();
        }
    }
}
