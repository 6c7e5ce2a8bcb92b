using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        [Fact]
        public void ServerSettingsSavedAfterATraceReadTheirPacketSettingsLoadBackWithTheirValues()
        {
            PacketGeneratorTests.RegisterSystemPing();
            var storage = new SettingStorage(folder, (name, throwExceptions) => null);
            var settings = storage.GetServerSettings();
            var configuration = storage.CreateServerConfiguration();
            settings.Configurations.Add(configuration);
            settings.WebServerSettings.Port = 8123;
            // A trace reads its configuration's packet settings, which makes them.
            Assert.NotNull(configuration.Engine.PacketGenSettings);
            storage.SaveServerSettings(settings);

            var loaded = new SettingStorage(folder, (name, throwExceptions) => null).GetServerSettings();
            Assert.Equal(8123, loaded.WebServerSettings.Port);
            Assert.Equal(configuration.ID, Assert.Single(loaded.Configurations).ID);
            Assert.Equal(configuration.Engine.PacketGenSettingsJSON.ToString(), loaded.Configurations[0].Engine.PacketGenSettingsJSON.ToString());
        }

        [Fact]
        public async Task ATargetAddedToASummaryIsTracedAndJoinsTheSummary()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var summary = server.CreateNewSummary("targets");
            var (licensing, _) = StartLicensing();
            var connection = await ServerConnection.Create(null, server, licensing, null, null);
            using var view = new MemoryDictionary(server, summary, DisplaySettings.GetDefaults(), GeneralSettings.GetDefaults(), connection.SummaryColumnDefs, LicenseStatusMode.Free, true);
            Exception failure = null;
            view.OnDataChanged += error => failure = error;

            var configID = QueueResolver.SettingStorage.GetServerSettings().Configurations[0].ID;
            var collector = await view.UpdateBuilder("127.0.0.1 Loopback", "localhost", IPAddress.Loopback, configID, TimeSpan.FromSeconds(1), false);

            Assert.Null(failure);
            Assert.Equal(IPAddress.Loopback, collector.TargetHost.IPAddress);
            Assert.Equal(configID, collector.GetConfigurationID());
            Assert.Equal(collector.CollectorID, Assert.Single(server.FindSummaryByUniqueID(summary.UniqueID).Hosts).CollectorID);
        }

        [Fact]
        public void ReopeningAStoredSessionWithNoSessionDataKeepsItsTarget()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            store.NavigateControl("session-1", "127.0.0.1");

            var collector = server.GetCollectorByID(server.LoadSession("session-1"));

            Assert.Equal(IPAddress.Loopback, collector.TargetHost.IPAddress);
            Assert.Equal("127.0.0.1", Assert.Single(store.AllocateFile()).OriginalTarget);
        }
        [Fact]
        public void ConfigurationsMadeClonedAndMovedInTheSettingsDialogAreSavedAndReadBack()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var (_, license) = StartLicensing();
            var model = new Seldevel.ViewModel.SettingsViewModel(() => license, server, QueueResolver.SettingStorage);
            model.Load();
            var first = model.Settings["ClientConfigurations"].Children[0]["ID"].ValueStr;

            var made = model.CreateNewConfig();
            var copy = model.CloneConfigID(first);
            model.MoveConfigUp(copy);
            model.Save();

            Assert.Equal(made, model.SearchConfigForID("ServerConfigurations", made)["ID"].ValueStr);
            var configurations = new SettingStorage(folder, (name, throwExceptions) => null).GetClientSettings().Configurations;
            Assert.Equal(new[] { first, copy, made }, configurations.Select(configuration => configuration.ID).Take(3).ToArray());
            Assert.EndsWith(" Copy", configurations[1].Name);
        }

        /// <summary>The settings of a ping type with one option.</summary>
        public class PortSettings : SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
        {
            [Setting(80)]
            public int Port { get; set; }
        }

        [Fact]
        public void APingTypeChosenInTheSettingsDialogIsAnnouncedAndItsEditedSettingsAreSavedAndReadBack()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            // A ping type with its settings form, as the program registers one.
            lock (DirectoryManager.PacketGenInstances)
                if (!DirectoryManager.PacketGenInstances.Exists(info => info.ID == "Ports"))
                    DirectoryManager.PacketGenInstances.Add(new Seldevel.PacketGenerator.PacketGenInfo { ID = "Ports", CreateGenerator = info => new AddinToken(), CreateSettings = info => new PortSettings(),
                        SettingMetaFactory = (info, settings) => new MetaStuff { Traits = "{}", Settings = new MetaUI.MetaSettings(settings).Serialize(false) } });
            var (_, license) = StartLicensing();
            var model = new Seldevel.ViewModel.SettingsViewModel(() => license, server, QueueResolver.SettingStorage);
            model.Load();
            model.CurrentConfigMeta = model.Settings.GetSetting("ServerConfigurations").Children[0];
            string announced = null;
            model.PingTypeChanged += pingType => announced = pingType;

            // The page's ping-type box sets the configuration's ping type and hands it on.
            model.CurrentConfigMeta["Engine"]["PingTypeID"].SetValue("Ports");
            model.SetPingType("Ports");
            model.CurrentConfigMeta["Engine"]["PacketGenSettings"]["Port"].SetValue(8080);
            model.Save();

            Assert.Equal("Ports", announced);
            Assert.Equal("Ports", model.GetPingType());
            // Under a free licence the engine's settings are not written to the file; the engine's
            // own settings hold them, and write them as their packet settings' JSON.
            var engine = QueueResolver.SettingStorage.GetServerSettings().Configurations[0].Engine;
            Assert.Equal("Ports", engine.PingTypeID);
            Assert.Equal(8080, (int)engine.SerializeAsJObject()["PacketGenSettingsJSON"]["Port"]);
        }
    }
}
