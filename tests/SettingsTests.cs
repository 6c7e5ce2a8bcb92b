using System;
using System.IO;
using Newtonsoft.Json;
using Seldevel.Settings;
using MetaUI;
using Xunit;

namespace Tests
{
    public class SettingsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests() => Directory.CreateDirectory(folder);
        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ClientSettingsSavedWithAChangedValueLoadBackWithTheDefaultsKept()
        {
            var storage = new SettingStorage(folder, (name, throwExceptions) => null);
            var settings = storage.GetClientSettings();
            Assert.Equal(5, settings.General.ShowWelcomeScreen);
            settings.General.ShowWelcomeScreen = 2;
            storage.SaveClientSettings(settings);

            var loaded = new SettingStorage(folder, (name, throwExceptions) => null).GetClientSettings();
            Assert.Equal(2, loaded.General.ShowWelcomeScreen);
            Assert.True(loaded.General.ShowHelperTips);
            Assert.NotNull(loaded.GetDefaultConfiguration());
        }

        [Fact]
        public void MetaSettingsOfTheServerSettingsRoundTripThroughJsonIntoEqualSettings()
        {
            var settings = new ServerSettings();
            settings.WebServerSettings.Port = 8123;
            settings.WebServerSettings.Username = "admin";

            var meta = new MetaSettings(settings);
            Assert.Equal(8123, meta.Root["WebServerSettings"]["Port"].GetValue<int>());
            var json = JsonConvert.SerializeObject(meta);
            var read = JsonConvert.DeserializeObject<MetaSettings>(json);
            read.Init();
            var copy = new ServerSettings();
            read.Save(copy);

            Assert.Equal(settings.Serialize(), copy.Serialize());
        }

        /// <summary>Settings with a nullable option and an option whose default the class changes.</summary>
        public class RetrySettings : SettingsBase
        {
            public RetrySettings() => UpdatePropDefault(nameof(Retries), 3);

            [Setting(5)]
            public int? Limit { get; set; }

            [Setting(1)]
            public int Retries { get; set; }
        }

        [Fact]
        public void ANullableOptionTakesItsDefaultAndAChangedDefaultHoldsForLaterSettings()
        {
            var settings = new RetrySettings();
            Assert.Equal(5, settings.Limit);

            Assert.Equal(3, new RetrySettings().Retries);
            settings.Retries = 3;
            Assert.Null(settings.SerializeAsJObject()["Retries"]);
        }
    }
}
