using Remoting;
using System;

namespace Seldevel.Controller
{

    /// <summary>
    /// Data-transfer types sent in remote notifications; each holds only settable properties and no
    /// behaviour.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class OpenSquadResult : IOpenSquadResult
    {
        public OpenSquadResultStatus Status { get; set; }
    }

    /// <summary>
    /// Links a collector to a session, both given by string IDs.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class CollectorSessionData : ICollectorSessionData
    {
        public string CollectorID { get; set; }

        public string SessionID { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
    {
        public string CollectorID { get; set; }

        /// <summary>
        /// The collector's new trace interval after a change.
        /// </summary>
        public TimeSpan Interval { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class FinalHopOnlyChangedArgs : IFinalHopOnlyChangedArgs
    {
        public string CollectorID { get; set; }

        public bool FinalHopOnly { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class ConfigurationChangedArgs : IConfigurationChangedArgs
    {
        public string CollectorID { get; set; }

        public string ConfigurationID { get; set; }

        public string ConfigurationName { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class AggregationProcessState : IAggregationProcessState
    {
        public bool Started { get; set; }
    }

    /// <summary>
    /// Reports a sentinel going online or offline, matched by its unique string ID rather than its
    /// numeric ID.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class MagnetoSentinelOnlineStatusChangedArgs : IMagnetoSentinelOnlineStatusChangedArgs
    {
        public string SentinelUniqueID { get; set; }

        public bool IsOnline { get; set; }
    }

    /// <summary>
    /// Sent when a sentinel goes offline; IsConfigured and the message travel with the numeric
    /// sentinel and session IDs.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class SentinelOfflineNotificationArgs : ISentinelOfflineNotificationArgs
    {
        public long SentinelID { get; set; }

        public long SessionID { get; set; }

        public string Message { get; set; }

        public bool IsConfigured { get; set; }
    }

    /// <summary>
    /// Sentinel details together with two session counts, all sessions and associated ones.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class SentinelInfoWithSessionCounts : ISentinelInfoWithSessionCounts
    {
        public int AllSessions { get; set; }

        public int AssociatedSessions { get; set; }

        public ClientSentinelInfo Info { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class ClientSentinelInfo : IClientSentinelInfo
    {
        public string Name { get; set; }

        public long ID { get; set; }

        public string UniqueID { get; set; }

        public bool IsOnline { get; set; }

        public string SecurityKey { get; set; }

        /// <summary>
        /// Name with a suffix that is added only when the sentinel is offline; online sentinels
        /// show the name alone.
        /// </summary>
        public string DisplayString
        {
            get
            {
                string name = Name;
                string suffix;
                if (!IsOnline)
                {
                    suffix = CoreLib.ViewTree.PublishGroup(88690);
                }
                else
                {
                    suffix = string.Empty;
                }
                return CoreLib.BookmarkType.PublishGroup(name, suffix);
            }
        }

        /// <summary>
        /// Copies all five fields from the shared type; the argument must not be null or a
        /// NullReferenceException is thrown.
        /// </summary>
        public static ClientSentinelInfo FromSentinelInfo(MagHubShared.SentinelInfo s)
        {
            return new ClientSentinelInfo
            {
                ID = s.ID,
                IsOnline = s.IsOnline,
                Name = s.Name,
                SecurityKey = s.SecurityKey,
                UniqueID = s.UniqueID
            };
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy; every field is a string, long or bool, so the copy
        /// shares nothing that can change.
        /// </summary>
        public ClientSentinelInfo Clone()
        {
            return CoreLib.ActivityOptions.PublishGroup(MemberwiseClone());
        }

        /// <summary>
        /// Builds a diagnostic line from a prefix, the name, a separator and an online or offline
        /// status text.
        /// </summary>
        public string GetDebugInfoString()
        {
            string prefix = CoreLib.ViewTree.PublishGroup(88711);
            string name = Name;
            string separator = CoreLib.ViewTree.PublishGroup(1901);
            string status;
            if (!IsOnline)
            {
                status = CoreLib.ViewTree.PublishGroup(88732);
            }
            else
            {
                status = CoreLib.ViewTree.PublishGroup(88747);
            }
            return CoreLib.XmlFileAttribute.PublishGroup(prefix, name, separator, status);
        }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class MagnetoConnectionChangedArgs : IMagnetoConnectionChangedArgs
    {
        public bool Connected { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class SentinelConnectionChangedArgs : ISentinelConnectionChangedArgs
    {
        public bool Connected { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class MagnetoClientConnectionChangedArgs : IMagnetoClientConnectionChangedArgs
    {
        /// <summary>
        /// Connection state carried as a raw int.
        /// </summary>
        public int State { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class SentinelClientConnectionChangedArgs : ISentinelClientConnectionChangedArgs
    {
        public int State { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class SentinelLndDeviceDataArgs : ISentinelLndDeviceDataArgs
    {
        public long SentinelID { get; set; }

        public string IP { get; set; }

        public string MacVendorInfo { get; set; }

        public string MacAddress { get; set; }

        public float ResponseLatency { get; set; }

        /// <summary>
        /// Arrays may be null if the sender did not set them.
        /// </summary>
        public string[] DiscoveryProtocols { get; set; }

        public string[] Descriptions { get; set; }

        public string Hostname { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class MaghubProtocolConfiguredArgs : IMaghubProtocolConfiguredArgs
    {
        public bool SelfConfiguredMagneto { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class MaghubBetaMessageReceivedArgs : IMaghubBetaMessageReceivedArgs
    {
        public string Message { get; set; }

        public bool Disable { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class CloudConnectBetaStatusChangedArgs : ICloudConnectBetaStatusChangedArgs
    {
        public bool Enabled { get; set; }
    }

    [ConstructClass(ConstructType.DataTransfer)]
    public class AgentEnablementChangedArgs : IAgentEnablementChangedArgs
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Exception with only a message; it adds no other data.
    /// </summary>
    [ConstructClass(ConstructType.DataTransfer)]
    public class CloudConnectException : Exception
    {
        public CloudConnectException(string message) : base(message)
        {
        }
    }

}
