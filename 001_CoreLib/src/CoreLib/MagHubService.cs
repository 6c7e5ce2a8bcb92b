using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Newtonsoft.Json;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    /// <summary>
    /// The ping server's hub connections, made from the cloud settings: a magneto client when the
    /// program runs traces on sentinels, a sentinel client when it runs them for another program.
    /// </summary>
    public class MagHubService
    {
        private readonly QueueResolver pingServer;
        private readonly SettingStorage settingStorage;

        public MagHubService(QueueResolver pingServer, SettingStorage settingStorage)
        {
            this.pingServer = pingServer;
            this.settingStorage = settingStorage;
            UpdateMagHubClients(false);
        }

        public MagnetoClient MagnetoClient { get; private set; }

        public SentinelClient SentinelClient { get; private set; }

        /// <summary>
        /// Makes an exception into the bundle sent to the hub.
        /// </summary>
        public Func<Exception, ExceptionBundle> CreateBundleFromException { get; set; }

        /// <summary>
        /// Makes the clients again from the cloud settings; with start set they connect at once.
        /// </summary>
        public void UpdateMagHubClients(bool start)
        {
            var cloudSettings = settingStorage.GetServerSettings().CloudServerSettings;
            MagnetoClient?.Dispose();
            SentinelClient?.Dispose();
            MagnetoClient = cloudSettings.IsMagnetoClient && MagHubConfigUrl.TryParse(cloudSettings.MagnetoConfigProtocolUrl, out var magneto)
                ? new MagnetoClient(magneto.MagHubServer, magneto.UniqueID) : null;
            SentinelClient = cloudSettings.IsSentinelClient && MagHubConfigUrl.TryParse(cloudSettings.SentinelConfigProtocolUrl, out var sentinel)
                ? new MagnetoSentinelClient(sentinel.MagHubServer, sentinel.UniqueID, 0) : null;
            // The ping server answers what the hub passes on: a magneto the sentinels' devices, a
            // sentinel the requests of its magneto.
            var sentinelClient = SentinelClient;
            if (MagnetoClient != null)
                MagnetoClient.MessageReceived += pingServer.OnMagnetoMessage;
            if (sentinelClient != null)
                sentinelClient.MessageReceived += message => pingServer.OnSentinelMessage(sentinelClient, message);
            if (!start)
                return;
            MagnetoClient?.StartConnectionMaintainer();
            SentinelClient?.StartConnectionMaintainer();
        }

        public void StartMagneto() => MagnetoClient?.StartConnectionMaintainer();

        public Task StopMagneto()
        {
            MagnetoClient?.Dispose();
            MagnetoClient = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the cloud connect address and makes the magneto client again from it.
        /// </summary>
        public void ResetCloudConnectBeta(string betaUrl)
        {
            var serverSettings = settingStorage.GetServerSettings();
            serverSettings.CloudServerSettings.BetaEnablementProtocolUrl = betaUrl;
            settingStorage.SaveServerSettings(serverSettings);
            UpdateMagHubClients(false);
        }

        /// <summary>
        /// Registers this program with the hub at the address under the licence key; the hub
        /// answers with the configuration link it is then set up from.
        /// </summary>
        public async Task<bool> EnableMagnetoFromLicense(string licenseKeyCode, string address, string magnetoName)
        {
            var answer = await Post(address, "magneto", new { LicenseKeyCode = licenseKeyCode, Name = magnetoName }).ConfigureAwait(false);
            if (!answer.Success)
                return false;
            pingServer.UseMagHubConfigUrl(answer.Result, true);
            return true;
        }

        /// <summary>
        /// The sentinel configuration link the hub keeps for an agent's link ID.
        /// </summary>
        public async Task<string> GetAutoSentinelLinkFromConfig(CloudConnectAgentConfig config)
        {
            var beta = settingStorage.GetServerSettings().CloudServerSettings.BetaEnablementProtocolUrl;
            var answer = await Post(beta, "agents", config).ConfigureAwait(false);
            return answer.Success ? answer.Result : null;
        }

        public async Task<string> GetSentinelConfigLink(string sentinelUniqueID)
            => (await GetMagneto().GetClusterSentinels().ConfigureAwait(false)) is SentinelInfo[] sentinels
                ? MagnetoClient.MagHubServer + "/sentinel/" + Array.Find(sentinels, s => s.UniqueID == sentinelUniqueID)?.UniqueID : null;

        /// <summary>
        /// Whether a configuration link names a hub that answers.
        /// </summary>
        public async Task<string> TestMagnetoConfiguration(string configUrl)
        {
            if (!MagHubConfigUrl.TryParse(configUrl, out var url))
                return "Invalid configuration link.";
            using (var client = new MagnetoClient(url.MagHubServer, url.UniqueID))
                return await Describe(() => client.GetClusterSentinels()).ConfigureAwait(false);
        }

        public Task<string> TestSentinelConfiguration()
            => SentinelClient == null ? Task.FromResult("Not configured as a sentinel.") : Task.FromResult(SentinelClient.ConnectionState.ToString());

        public async Task<string> SendSentinelAutoConfigLink(string destinationEmail, string link)
        {
            var answer = await Post(GetMagneto().MagHubServer, "magneto/" + MagnetoClient.MagnetoUniqueID + "/mail", new { Recipient = destinationEmail, Link = link }).ConfigureAwait(false);
            return answer.Result;
        }

        /// <summary>
        /// A collector that mirrors a sentinel's session passes its start, pause and interval on to
        /// the sentinel.
        /// </summary>
        public void SetupCollectorAsMagneto(BitmapProvider collector)
        {
            collector.StatusChanged += args =>
            {
                if (args.NewStatus == CollectorStatus.Running)
                    MagnetoClient?.PostOutboundMessage(new StartMessage());
                else if (args.NewStatus == CollectorStatus.Paused)
                    MagnetoClient?.PostOutboundMessage(new PauseMessage());
            };
            collector.TraceIntervalChanged += args => MagnetoClient?.PostOutboundMessage(new TraceIntervalMessage());
        }

        /// <summary>
        /// A collector that runs a trace for another program starts and pauses as it is told.
        /// </summary>
        public void SetupCollectorAsSentinel(BitmapProvider collector)
        {
            if (SentinelClient == null)
                return;
            SentinelClient.MessageReceived += message =>
            {
                if (message is StartMessage)
                    collector.Start();
                else if (message is PauseMessage)
                    collector.Pause();
            };
        }

        private MagnetoClient GetMagneto() => MagnetoClient ?? throw new NotConnectedToHubException();

        private static async Task<string> Describe(Func<Task> call)
        {
            try
            {
                await call().ConfigureAwait(false);
                return MagHubClientConnectionState.Connected.ToString();
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        private static async Task<HubResult> Post(string server, string path, object body)
        {
            using (var http = new HttpClient())
            using (var response = await http.PostAsync(server.TrimEnd('/') + "/api/" + path,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).ConfigureAwait(false))
                return JsonConvert.DeserializeObject<HubResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))
                    ?? new HubResult { Result = response.ReasonPhrase };
        }
    }
}
