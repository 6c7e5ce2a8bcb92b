using System;

namespace Seldevel.Settings.Server {

    /// <summary>
    /// The web interface: whether it runs, its port and the basic-authentication account.
    /// </summary>
    public class WebServerSettings : SettingsBase {

        [Setting(false)]
        public bool ServerEnabled { get; set; }

        [Setting(8080)]
        public int Port { get; set; }

        [Setting("")]
        public string Username { get; set; }

        [Setting("")]
        public string Password { get; set; }
    }

    /// <summary>
    /// The mail server the alert e-mails go through.
    /// </summary>
    public class EmailSettings : SettingsBase {

        [Setting("")]
        public string ReturnAddress { get; set; }

        [Setting("")]
        public string SmtpServer { get; set; }

        [Setting(25)]
        public int ServerPort { get; set; }

        [Setting("")]
        public string SmtpServerUsername { get; set; }

        [Setting("")]
        public string SmtpServerPassword { get; set; }

        [Setting(false)]
        public bool UseSmtpAuth { get; set; }

        [Setting(true)]
        public bool UseStartTls { get; set; }
    }

    public class AdHocSettings : SettingsBase {

        /// <summary>
        /// Whether new sessions start in ad hoc persistence.
        /// </summary>
        [Setting(false)]
        public bool StartNewSessionsAdHocMode { get; set; }
    }

    public class DynamicDnsSettings : SettingsBase {

        /// <summary>
        /// The DynamicDnsMode new sessions take, as its number.
        /// </summary>
        [Setting(0)]
        public int UpdateMode { get; set; }
    }

    /// <summary>
    /// The cloud hub roles of this server and the links that configured them.
    /// </summary>
    public class CloudServerSettings : SettingsBase {

        [Setting(false)]
        public bool IsMagnetoClient { get; set; }

        [Setting(false)]
        public bool IsSentinelClient { get; set; }

        [Setting("")]
        public string MagnetoConfigProtocolUrl { get; set; }

        [Setting("")]
        public string SentinelConfigProtocolUrl { get; set; }

        [Setting("")]
        public string BetaEnablementProtocolUrl { get; set; }

        [Setting("")]
        public string AgentName { get; set; }

        [Setting("")]
        public string AgentLinkID { get; set; }

        /// <summary>
        /// The cloud-connect beta is on once a link enabled it.
        /// </summary>
        public bool IsCloudConnectBetaEnabled() => !string.IsNullOrEmpty(BetaEnablementProtocolUrl);
    }
}
